// Stand-in for NGUI's NGUIText: the text alignment values, and the removal of NGUI's inline colour and style codes.
using System.Text.RegularExpressions;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    static readonly Regex sSymbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup|/?url(?:=[^\]]*)?)\]");

    public static string StripSymbols(string text)
    {
        return string.IsNullOrEmpty(text) ? "" : sSymbols.Replace(text, "");
    }
}
