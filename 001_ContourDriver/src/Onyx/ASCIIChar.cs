namespace ContourDriver.Onyx
{
    /// <summary>
    /// Readable forms of bytes for frame texts.
    /// </summary>
    public static class ASCIIChar
    {
        private static readonly string[] ControlNames =
        {
            "NUL", "SOH", "STX", "ETX", "EOT", "ENQ", "ACK", "BEL", "BS", "HT", "LF", "VT", "FF", "CR", "SO", "SI",
            "DLE", "DC1", "DC2", "DC3", "DC4", "NAK", "SYN", "ETB", "CAN", "EM", "SUB", "ESC", "FS", "GS", "RS", "US"
        };

        /// <summary>
        /// A control byte as its name in angle brackets, e.g. "&lt;STX&gt;"; any other byte as its
        /// character.
        /// </summary>
        public static string GetAsciiRepresentation(byte value)
        {
            if (value < ControlNames.Length)
                return string.Format("<{0}>", ControlNames[value]);
            return ((char)value).ToString();
        }
    }
}
