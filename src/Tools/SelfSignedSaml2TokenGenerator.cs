/*
 * Builds a SAML 2.0 bearer assertion for one name identifier, limited to an audience URI built
 * from settings and valid for ten minutes. It is signed with a certificate whose private key is
 * given as raw bytes and a password.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Protocols.WSTrust;
using Microsoft.IdentityModel.Protocols.WSTrust.Bindings;
using Microsoft.IdentityModel.SecurityTokenService;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace HostClientWindows.Tools
{
    internal sealed class SelfSignedSaml2TokenGenerator
    {
        public static Saml2SecurityToken GetSamlAssertionSignedWithCertificate(string nameIdentifierClaim, byte[] certificateWithPrivateKeyRawBytes, string password)
        {
            //Service namespace and app Uri
            string audienceUriString = string.Format(CultureInfo.InvariantCulture, ConfigurationManager.AppSettings["SAMLASSERTIONSIGNEDWITHCERTIFICATE"],
                ConfigurationManager.AppSettings["OAUT_SERVICE_NAMESPACE"],
                ConfigurationManager.AppSettings["ACS_HOST_URL"]);

            //Create the Saml2 assertion
            Saml2Assertion samlAssertion = new Saml2Assertion(new Saml2NameIdentifier(nameIdentifierClaim));

            //Add the conditions
            Saml2Conditions conditions = new Saml2Conditions();

            // Valid from the moment of creation, in UTC, for the minutes its exchange for an
            // access token takes.
            conditions.NotBefore = DateTime.UtcNow;
            // For example, created at 12:00:00 UTC gives NotOnOrAfter 12:10:00 UTC.
            conditions.NotOnOrAfter = conditions.NotBefore.Value.AddMinutes(10);
            // RelativeOrAbsolute accepts the formatted setting whether or not it forms an absolute
            // URI.
            conditions.AudienceRestrictions.Add(new Saml2AudienceRestriction(new Uri(audienceUriString, UriKind.RelativeOrAbsolute)));

            samlAssertion.Conditions = conditions;

            //Provide the Subject
            Saml2Subject subject = new Saml2Subject();
            // Bearer confirmation means the presenter of the token is accepted as its subject,
            // with no further proof.
            subject.SubjectConfirmations.Add(new Saml2SubjectConfirmation(Saml2Constants.ConfirmationMethods.Bearer));
            subject.NameId = new Saml2NameIdentifier(nameIdentifierClaim);

            samlAssertion.Subject = subject;

            // MachineKeySet keeps the private key in the machine key store rather than the user
            // profile; a wrong password makes this constructor throw CryptographicException.
            var mycert = new X509Certificate2(certificateWithPrivateKeyRawBytes, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);

            //Sign the assertion
            X509SigningCredentials credentials = new X509SigningCredentials(mycert);
            samlAssertion.SigningCredentials = credentials;

            return new Saml2SecurityToken(samlAssertion);
        }
    }
}
