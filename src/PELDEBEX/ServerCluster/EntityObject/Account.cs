/*
 * Account holds a user's address, its incoming and outgoing servers, and a string dictionary of
 * settings. Serialize writes Settings as DataContract XML into SettingsXml, so SettingsXml matches
 * Settings only as of its last call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace PELDEBEX.ServerCluster.EntityObject
{
    public class Account
    {
        #region Properties

        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public string EmailAddress { get; set; }

        public AccountServer IncomingServer { get; set; }

        public AccountServer OutgoingServer { get; set; }

        public IDictionary<string, string> Settings { get; } = new Dictionary<string, string>();

        public string SettingsXml { get; set; }

        #endregion Properties

        #region Public Methods

        public void Serialize()
        {
            StringWriter writer = new StringWriter();

            using (XmlWriter xmlWriter = XmlWriter.Create(writer))
            {
                // The serializer is built for Dictionary<string, string>. This matches the
                // instance Settings always holds, because the property has no setter.
                new DataContractSerializer(typeof(Dictionary<string, string>)).WriteObject(xmlWriter, Settings);
            }

            // The text is read only after the using block disposes the XmlWriter, which flushes
            // it; reading earlier could miss buffered output.
            SettingsXml = writer.ToString();
        }

        #endregion Public Methods
    }
}
