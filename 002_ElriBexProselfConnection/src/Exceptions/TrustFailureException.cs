/*
 * Exception for certificate trust failures that can also show its own message boxes.
 * ShowErrorMessage displays an error built from resource messages. ConformConnectOnSSLWithError
 * asks the user whether to continue despite the policy's last certificate problem. It derives from
 * System.Exception, not WebDAVException, so WebDAVException handlers do not catch it.
 */
using System;
using System.Windows.Forms;
using ElriBex.Common.Resource;

namespace ElriBex.Proself.Connection.Exceptions
{
    public class TrustFailureException : Exception
    {
        public TrustFailureException()
        {

        }

        public TrustFailureException(string message)
            : base(message)
        {

        }

        public TrustFailureException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        /// <summary>
        /// Passes requestUri and Message, in that order, as format arguments to resource message 1,
        /// with message 2 as the dialog title.
        /// </summary>
        public void ShowErrorMessage(string requestUri)
        {
            MessageBox.Show(

                string.Format(
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 1),
                    requestUri,
                    Message
                ),
                ResourceMessage.GetMessage(typeof(TrustFailureException), 2),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
        }

        /// <summary>
        /// Like the overload above but without the URI: Message is the only format argument to
        /// resource message 3, and message 4 is the title.
        /// </summary>
        public void ShowErrorMessage()
        {
            MessageBox.Show(
                
                 string.Format(
                     ResourceMessage.GetMessage(typeof(TrustFailureException), 3),
                     Message
                 ),
                 ResourceMessage.GetMessage(typeof(TrustFailureException), 4),
                 MessageBoxButtons.OK,
                 MessageBoxIcon.Error
            );
        }

        /// <summary>
        /// Handles exactly three problem codes: untrusted root, expired and wrong usage. For each
        /// one a Yes/No warning appears; No returns false, and Yes sets the matching flag on Policy
        /// and returns true. Any other code, VALID included, shows the error box and returns false.
        /// Only LastCertificateProblem is checked, so one call settles one problem.
        /// </summary>
        public bool ConformConnectOnSSLWithError(string requestUri, CustomCertificatePolicy Policy)
        {

            if (Policy.LastCertificateProblem == (int)CertificateProblem.UNTRUSTEDROOT)
            {
                if (DialogResult.No == MessageBox.Show(
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 5),
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 6),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning
                ))
                {
                    return false;
                }
                else
                {
                    Policy.UntrustRoot = true;
                }
            }
            else if (Policy.LastCertificateProblem == (int)CertificateProblem.EXPIRED)
            {
                if (DialogResult.No == MessageBox.Show(
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 7),
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 8),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning
                ))
                {
                    return false;
                }
                else
                {
                    Policy.Expired = true;
                }
            }
            else if (Policy.LastCertificateProblem == (int)CertificateProblem.WRONG_USAGE)
            {
                if (DialogResult.No == MessageBox.Show(
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 9),
                    ResourceMessage.GetMessage(typeof(TrustFailureException), 10),
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning
                ))
                {
                    return false;
                }
                else
                {
                    Policy.WrongUsage = true;
                }
            }
            else
            {
                ShowErrorMessage(requestUri);
                return false;
            }

            return true;
        }
    }
}
