// Stand-in for the Microsoft.IdentityModel assembly (not served by any registry): only the
// members HostClientWindows calls, writing a SAML 2.0 assertion signed with SignedXml.
using System;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Microsoft.IdentityModel.SecurityTokenService;

namespace Microsoft.IdentityModel.SecurityTokenService
{
    public class X509SigningCredentials
    {
        /// <summary>
        /// Unlike the Microsoft.IdentityModel class, which throws ArgumentNullException for a null
        /// certificate, this stub stores null unchecked, and WriteToken then fails on the missing
        /// certificate.
        /// </summary>
        public X509SigningCredentials(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; private set; }
    }
}

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    public static class WSTrustConstants
    {
        public const string NamespaceURI = "http://docs.oasis-open.org/ws-sx/ws-trust/200512";
    }
}

namespace Microsoft.IdentityModel.Protocols.WSTrust.Bindings
{
    public enum SecurityMode
    {
        Message,
        TransportWithMessageCredential
    }
}

namespace Microsoft.IdentityModel.Tokens.Saml11
{
    public static class Saml11Constants
    {
        public const string Namespace = "urn:oasis:names:tc:SAML:1.0:assertion";
    }
}

namespace Microsoft.IdentityModel.Tokens.Saml2
{
    public static class Saml2Constants
    {
        public const string Namespace = "urn:oasis:names:tc:SAML:2.0:assertion";

        public static class ConfirmationMethods
        {
            public static readonly Uri Bearer = new Uri("urn:oasis:names:tc:SAML:2.0:cm:bearer");
        }
    }

    public class Saml2NameIdentifier
    {
        public Saml2NameIdentifier(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    public class Saml2AudienceRestriction
    {
        public Saml2AudienceRestriction(Uri audience)
        {
            Audience = audience;
        }

        public Uri Audience { get; private set; }
    }

    public class Saml2Conditions
    {
        public DateTime? NotBefore { get; set; }
        public DateTime? NotOnOrAfter { get; set; }
        public Collection<Saml2AudienceRestriction> AudienceRestrictions { get; } = new Collection<Saml2AudienceRestriction>();
    }

    public class Saml2SubjectConfirmation
    {
        public Saml2SubjectConfirmation(Uri method)
        {
            Method = method;
        }

        public Uri Method { get; private set; }
    }

    public class Saml2Subject
    {
        public Saml2NameIdentifier NameId { get; set; }
        public Collection<Saml2SubjectConfirmation> SubjectConfirmations { get; } = new Collection<Saml2SubjectConfirmation>();
    }

    public class Saml2Assertion
    {
        public Saml2Assertion(Saml2NameIdentifier issuer)
        {
            Issuer = issuer;
            Id = "_" + Guid.NewGuid().ToString("N");
            IssueInstant = DateTime.UtcNow;
        }

        public string Id { get; private set; }
        public DateTime IssueInstant { get; private set; }
        public Saml2NameIdentifier Issuer { get; private set; }
        public Saml2Conditions Conditions { get; set; }
        public Saml2Subject Subject { get; set; }
        public X509SigningCredentials SigningCredentials { get; set; }
    }

    public class Saml2SecurityToken
    {
        public Saml2SecurityToken(Saml2Assertion assertion)
        {
            Assertion = assertion;
        }

        public Saml2Assertion Assertion { get; private set; }
    }

    public class Saml2SecurityTokenHandler
    {
        /// <summary>
        /// Writes the assertion as SAML 2.0 XML with an enveloped signature by the credentials'
        /// certificate.
        /// </summary>
        public void WriteToken(XmlWriter writer, Saml2SecurityToken token)
        {
            Saml2Assertion assertion = token.Assertion;
            XmlDocument documento = new XmlDocument { PreserveWhitespace = true };
            XmlElement raiz = Elemento(documento, documento, "Assertion");
            raiz.SetAttribute("ID", assertion.Id);
            raiz.SetAttribute("Version", "2.0");
            raiz.SetAttribute("IssueInstant", XmlConvert.ToString(assertion.IssueInstant, XmlDateTimeSerializationMode.Utc));
            Elemento(documento, raiz, "Issuer").InnerText = assertion.Issuer.Value;
            // Subject is optional here; the Microsoft.IdentityModel handler refuses to write an
            // assertion that has neither a subject nor statements, and this stub writes no
            // statements at all.
            if (assertion.Subject != null)
            {
                XmlElement sujeto = Elemento(documento, raiz, "Subject");
                if (assertion.Subject.NameId != null)
                    Elemento(documento, sujeto, "NameID").InnerText = assertion.Subject.NameId.Value;
                foreach (Saml2SubjectConfirmation confirmacion in assertion.Subject.SubjectConfirmations)
                    Elemento(documento, sujeto, "SubjectConfirmation").SetAttribute("Method", confirmacion.Method.AbsoluteUri);
            }
            if (assertion.Conditions != null)
            {
                XmlElement condiciones = Elemento(documento, raiz, "Conditions");
                if (assertion.Conditions.NotBefore.HasValue)
                    condiciones.SetAttribute("NotBefore", XmlConvert.ToString(assertion.Conditions.NotBefore.Value, XmlDateTimeSerializationMode.Utc));
                if (assertion.Conditions.NotOnOrAfter.HasValue)
                    condiciones.SetAttribute("NotOnOrAfter", XmlConvert.ToString(assertion.Conditions.NotOnOrAfter.Value, XmlDateTimeSerializationMode.Utc));
                foreach (Saml2AudienceRestriction restriccion in assertion.Conditions.AudienceRestrictions)
                    Elemento(documento, Elemento(documento, condiciones, "AudienceRestriction"), "Audience").InnerText = restriccion.Audience.OriginalString;
            }
            if (assertion.SigningCredentials != null)
            {
                SignedXml firmado = new SignedXml(raiz) { SigningKey = assertion.SigningCredentials.Certificate.PrivateKey };
                Reference referencia = new Reference("#" + assertion.Id);
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigExcC14NTransform());
                firmado.AddReference(referencia);
                firmado.KeyInfo = new KeyInfo();
                firmado.KeyInfo.AddClause(new KeyInfoX509Data(assertion.SigningCredentials.Certificate));
                firmado.ComputeSignature();
                raiz.InsertAfter(documento.ImportNode(firmado.GetXml(), true), raiz.FirstChild);
            }
            documento.DocumentElement.WriteTo(writer);
            writer.Flush();
        }

        private static XmlElement Elemento(XmlDocument documento, XmlNode padre, string nombre)
        {
            XmlElement elemento = documento.CreateElement("saml", nombre, Saml2Constants.Namespace);
            padre.AppendChild(elemento);
            return elemento;
        }
    }
}
