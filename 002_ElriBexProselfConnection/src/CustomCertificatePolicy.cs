/*
 * Decides, through the .NET ICertificatePolicy hook, whether an HTTPS request may go ahead despite
 * a reported certificate problem. CheckValidationResult switches on the problem code. A valid
 * certificate always passes. The wrong-usage, expired and untrusted-root codes pass only when the
 * matching flag is set, and any other code is rejected. When one of those three codes is rejected,
 * the code is saved in LastCertificateProblem so a caller can read afterwards why the connection
 * failed. All settings are plain properties with no validation, and one instance keeps this state
 * across every request it checks.
 */
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;

namespace ElriBex.Proself.Connection
{
	public class CustomCertificatePolicy : ICertificatePolicy
	{
		/// <summary>
		/// These thirteen flags start true, while untrustRoot, expired and wrongUsage below start
		/// false, so by default the three problems that CheckValidationResult tests for are
		/// rejected.
		/// </summary>
		private bool chaining = true;
		private bool cnNoMatch = true;
		private bool critical = true;
		private bool issuerchaining = true;
		private bool malformed = true;
		private bool pathlenconst = true;
		private bool purpose = true;
		private bool revocationFailure = true;
		private bool revoked = true;
		private bool role = true;
		private bool untrustedCa = true;
		private bool untrustedTestRoot = true;
		private bool validityperiodnesting = true;
		private bool untrustRoot;
		private bool expired;
		private bool wrongUsage;

        public bool Chaining
        {
            get { return this.chaining; }
            set { this.chaining = value; }
        }

        public bool CNNoMatch
        {
            get { return this.cnNoMatch; }
            set { this.cnNoMatch = value; }
        }

        public bool Critical
        {
            get { return this.critical; }
            set { this.critical = value; }
        }

        public bool IssuerChaining
        {
            get { return this.issuerchaining; }
            set { this.issuerchaining = value; }
        }

        public bool Malformed
        {
            get { return this.malformed; }
            set { this.malformed = value; }
        }

        public bool PathLenconst
        {
            get { return this.pathlenconst; }
            set { this.pathlenconst = value; }
        }

        public bool Purpose
        {
            get { return this.purpose; }
            set { this.purpose = value; }
        }

        public bool RevocationFailure
        {
            get { return this.revocationFailure; }
            set { this.revocationFailure = value; }
        }

        public bool Revoked
        {
            get { return this.revoked; }
            set { this.revoked = value; }
        }

        public bool Role
        {
            get { return this.role; }
            set { this.role = value; }
        }

        public bool UntrustedCA
        {
            get { return this.untrustedCa; }
            set { this.untrustedCa = value; }
        }

        public bool UntrustedTestRoot
        {
            get { return this.untrustedTestRoot; }
            set { this.untrustedTestRoot = value; }
        }

        public bool ValidItypeRIODNESTING
        {
            get { return this.validityperiodnesting; }
            set { this.validityperiodnesting = value; }
        }

        public bool UntrustRoot
        {
            get { return this.untrustRoot; }
            set { this.untrustRoot = value; }
        }

        public bool Expired
        {
            get { return this.expired; }
            set { this.expired = value; }
        }

        public bool WrongUsage
        {
            get { return this.wrongUsage; }
            set { this.wrongUsage = value; }
        }


        /// <summary>
        /// Holds the last rejected problem code. It starts at zero, is overwritten on each later
        /// recorded rejection and is never cleared by accepted requests.
        /// </summary>
        private int lastCertificateProblem;
		private X509Certificate clientCertificate;

        public int LastCertificateProblem
        {
            get { return this.lastCertificateProblem; }
            set { this.lastCertificateProblem = value; }
        }

        public X509Certificate ClientCertificate
        {
            get { return this.clientCertificate; }
            set { this.clientCertificate = value; }
        }
		
		protected string serverURL;

        public string ServerURL
        {
            get { return this.serverURL; }
            set { this.serverURL = value; }
        }

		public CustomCertificatePolicy()
		{
		}
        
        public bool CheckValidationResult(
            ServicePoint srvPoint, X509Certificate certificate,
            WebRequest request, int certificateProblem)
		{
			// certificateProblem arrives as a signed int and is compared against the
			// CertificateProblem values cast to int; a code that matches none of the cases falls
			// through to the final rejection.
			switch (certificateProblem)
			{
				//certificate problemの切り分け
				case (int)CertificateProblem.WRONG_USAGE:
					//証明書の使用法に誤りがある
					if(!this.WrongUsage) {
						// Recording happens only on rejection, so with WrongUsage set to true a
						// wrong-usage certificate passes and leaves the earlier value untouched.
						lastCertificateProblem = certificateProblem;
					}
					return this.WrongUsage;

				case (int)CertificateProblem.VALID:
					// A valid certificate is accepted regardless of any flag and does not touch
					// LastCertificateProblem.
					return true;

				case (int)CertificateProblem.EXPIRED:
					//証明書の有効期限切れ
					if(!this.Expired) {
						lastCertificateProblem = certificateProblem;
					}
					return this.Expired;

				case (int)CertificateProblem.UNTRUSTEDROOT:
					//証明書の信頼ストアに入っていない
					if(!this.UntrustRoot) {
						lastCertificateProblem = certificateProblem;
					}
					return this.UntrustRoot;
			}
						
			// Unlisted codes are rejected without being recorded, so after such a failure
			// LastCertificateProblem may still show an older problem.
			return false;
        }
    }
}
