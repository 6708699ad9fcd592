/*
 * Round-trips a SecureCredential through XmlSerializer and checks that the XML holds the password
 * only in scrambled form, that reading it back gives an equal credential, and that its network
 * credential splits the domain from the user name.
 */
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using AldaTec.Security;
using Xunit;

namespace AldaTec.Tests.Common
{
    public class SecurityTests
    {
        [Fact]
        public void SecureCredentialIsStoredScrambledAndReadBack()
        {
            var credential = new SecureCredential(@"CONTOSO\svc-copy", "pa55word");
            var serializer = new XmlSerializer(typeof(SecureCredential));
            var xml = new StringWriter();
            serializer.Serialize(xml, credential);

            // The XML must not contain the plain password but must carry the "#scrambled" marker.
            Assert.DoesNotContain("pa55word", xml.ToString());
            Assert.Contains("#scrambled", xml.ToString());

            var read = (SecureCredential)serializer.Deserialize(new StringReader(xml.ToString()));
            Assert.Equal(credential, read);
            NetworkCredential network = read.GetCredential(new Uri("http://localhost/"), "NTLM");
            Assert.Equal("svc-copy", network.UserName);
            Assert.Equal("CONTOSO", network.Domain);
            Assert.Equal("pa55word", network.Password);

            // AsReadOnly gives a view whose setters throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => read.AsReadOnly.UserName = "other");
        }
    }
}
