/*
 * AccountServer carries only an Id, which Account entities reference as their incoming and
 * outgoing server.
 */
using System;

namespace PELDEBEX.ServerCluster.EntityObject
{
    public class AccountServer
    {
        public Guid Id { get; set; }
    }
}
