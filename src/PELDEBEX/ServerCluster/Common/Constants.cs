/*
 * Holds the earliest date that SQL Server's datetime type accepts, as a DateTime.
 */
using System;
using System.Data.SqlTypes;

namespace PELDEBEX.ServerCluster.Common
{
    public static class Constants
    {
        public static readonly DateTime SqlMinimumDateTime = SqlDateTime.MinValue.Value;
    }
}
