namespace ElriBex.Proself.Connection
{
    /// <summary>
    /// Compared as ints, so each value is cast with unchecked. For example, 0x800B0101 is
    /// 2148204801, above int.MaxValue, and becomes -2146762495.
    /// </summary>
    public enum CertificateProblem
    {
        /// <summary>i.e. No error found for this cert.
        /// </summary>
        VALID = unchecked((int)0),
        /// <summary>The lifetime of a certificate is invalid.
        /// </summary>
        EXPIRED = unchecked((int)0x800B0101),
        VALIDITYPERIODNESTING = unchecked ((int)0x800B0102),
        ROLE = unchecked ((int)0x800B0103),
        PATHLENCONST = unchecked ((int)0x800B0104),
        CRITICAL = unchecked ((int)0x800B0105),
        PURPOSE = unchecked ((int)0x800B0106),
        ISSUERCHAINING = unchecked ((int)0x800B0107),
        MALFORMED = unchecked ((int)0x800B0108),
        /// <summary>i.e. A certification chain could not be built to a trusted 
        ///root authority.
        /// </summary>
        UNTRUSTEDROOT = unchecked((int)0x800B0109),
        /// <summary>i.e. A chain of certificates was not correctly 
        ///created.
        /// </summary>
        CHAINING = unchecked((int)0x800B010A),
        /// <summary>i.e. A certificate was explicitly revoked by its issuer.
        /// </summary>
        REVOKED = unchecked((int)0x800B010C),
        UNTRUSTEDTESTROOT = unchecked ((int)0x800B010D),
        REVOCATION_FAILURE = unchecked ((int)0x800B010E),
        /// <summary>A certificate's CN name does not match the passed value.
        /// </summary>
        CN_NO_MATCH = unchecked((int) 0x800B010F),
        /// <summary>
        /// One of the three problems TrustFailureException lets the user accept, alongside EXPIRED
        /// and UNTRUSTEDROOT.
        /// </summary>
        WRONG_USAGE = unchecked((int)0x800B0110),
        UNTRUSTEDCA = unchecked((int)0x800B0112),
    }
}
