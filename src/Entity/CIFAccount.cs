/*
 * Holds a customer record for CIFCreation as plain string properties, each named after the
 * input-layout field it fills. A caller sets only the properties it needs; the example program
 * sets them by name through reflection. The class has no lengths, types or checks, so each value's
 * size and encoding are decided when CIFCreation lays it out. The tests show this: one string
 * becomes EBCDIC text and another becomes packed bytes.
 */
namespace MBaseAccess.Entity
{
    /// <summary>
    /// The customer fields that CIFCreation copies into the input layout, one per field name.
    /// </summary>
    public class CIFAccount
    {
        /// <summary>
        /// Fields left null still make a request: the 1732 test sets only CFFZIP and gets a
        /// non-null result back.
        /// </summary>
        public string TCFTTIT { get; set; }
        public string TCFNA1 { get; set; }
        public string TCFNA1A { get; set; }
        public string TCFETIT { get; set; }
        public string TCFASN1 { get; set; }
        public string TCFASN2 { get; set; }
        /// <summary>
        /// In the 1722 test, a 13-digit value here reaches the request as the same 13 characters in
        /// EBCDIC.
        /// </summary>
        public string CFSSNO { get; set; }
        public string CFSSCD { get; set; }
        public string CFCIDT { get; set; }
        public string BTCTYP { get; set; }
        public string BTMBTY { get; set; }
        /// <summary>
        /// In the 1722 test, the value "12" here arrives as the three bytes 00 01 2F, which are
        /// packed digits 00012 with sign nibble F. So a string property can still fill a numeric
        /// layout field.
        /// </summary>
        public string CFBRNN { get; set; }
        public string CFCOST { get; set; }
        public string CFOFFR { get; set; }
        public string CFBIR8 { get; set; }
        public string CFRESD { get; set; }
        public string CFCNTY { get; set; }
        public string CFCITZ { get; set; }
        public string CFRACE { get; set; }
        public string CFINQC { get; set; }
        public string CFEMPL { get; set; }
        public string CFHPHO { get; set; }
        public string CFBPHO { get; set; }
        public string CFBFHO { get; set; }
        public string CFSEX { get; set; }
        public string CFSMSA { get; set; }
        public string CFBUST { get; set; }
        public string CFSCLA { get; set; }
        public string CFCRAT { get; set; }
        public string CFGRUP { get; set; }
        public string CFCCYC { get; set; }
        public string CFTINS { get; set; }
        public string CFWHCD { get; set; }
        public string CFWHPR { get; set; }
        public string CFINSC { get; set; }
        public string CFVIPC { get; set; }
        public string CFDEAD { get; set; }
        public string CFBADA { get; set; }
        public string CFHLDM { get; set; }
        public string CFFSD6 { get; set; }
        public string CFSIC1 { get; set; }
        public string CFSIC2 { get; set; }
        public string CFSIC3 { get; set; }
        public string CFSIC4 { get; set; }
        public string CFSIC5 { get; set; }
        public string CFSIC6 { get; set; }
        public string CFSIC7 { get; set; }
        public string CFSIC8 { get; set; }
        public string CFUIC1 { get; set; }
        public string CFUIC2 { get; set; }
        public string CFUIC3 { get; set; }
        public string CFUIC4 { get; set; }
        public string CFUIC5 { get; set; }
        public string CFUIC6 { get; set; }
        public string CFUIC7 { get; set; }
        public string CFUIC8 { get; set; }
        public string CFRETN { get; set; }
        public string SSCODE { get; set; }
        public string ACTYPE { get; set; }
        public string TLBSRC { get; set; }
        public string CRTAC { get; set; }
        public string CFENA1 { get; set; }
        public string CBINCC { get; set; }
        public string CFZTYP { get; set; }
        public string CFEDLV { get; set; }
        public string CFEADD { get; set; }
        public string CFFHNO { get; set; }
        public string CFFVNO { get; set; }
        public string CFFBLD { get; set; }
        public string CFFALY { get; set; }
        public string CFFLAN { get; set; }
        public string CFFRD { get; set; }
        public string CFFDIS { get; set; }
        public string CFFCIT { get; set; }
        public string CFFST { get; set; }
        /// <summary>
        /// In the 1732 test, this value is found as EBCDIC text inside that code's 709-byte input
        /// area.
        /// </summary>
        public string CFFZIP { get; set; }
    }
}
