/// <summary>
/// Stand-in for the code's hidden string table, which is not in the source tree. Its strings are
/// not decoded, guessed or written here. Every member returns NoText, a lone NUL character that no
/// map name holds, so each alias branch of MapPathfinder.GetEntry matches nothing and a lookup
/// falls through to the exact-name and static-cell lookups. (null would make StartsWith and
/// Contains throw, and an empty string would make every one of those tests pass.)
/// </summary>
internal static class mr
{
    internal static class qe
    {
        private const string NoText = "\0";

        public static string Ey() => NoText;
        public static string EZ() => NoText;
        public static string Ez() => NoText;
        public static string eA() => NoText;
        public static string fL() => NoText;
        public static string fI() => NoText;
        public static string fl() => NoText;
        public static string fg() => NoText;
        public static string fq() => NoText;
        public static string fz() => NoText;
        public static string GA() => NoText;
        public static string fV() => NoText;
        public static string Ga() => NoText;
        public static string fw() => NoText;
        public static string fv() => NoText;
        public static string fF() => NoText;
        public static string fP() => NoText;
        public static string fd() => NoText;
        public static string fp() => NoText;
        public static string FJ() => NoText;
        public static string fQ() => NoText;
        public static string FH() => NoText;
        public static string fW() => NoText;
        public static string Fk() => NoText;
        public static string GB() => NoText;
        public static string FM() => NoText;
        public static string ea() => NoText;
        public static string eB() => NoText;
        public static string i() => NoText;
        public static string eb() => NoText;
    }
}
