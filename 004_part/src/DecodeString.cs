/*
 * Pairs an allow rule that grants one process right to an identity, without inheritance, with a
 * helper that turns encoded text back into strings.
 */
using System.Security.AccessControl;
using System.Security.Principal;

public class DecodeString : AccessRule
{
    private const int ProcessQueryLimitedInformation = 0x1000;

    public DecodeString(IdentityReference identity)
        : base(identity, ProcessQueryLimitedInformation, false, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow)
    {

    }
    
    internal static string Decode(string text, int startIndex, string skey)
    {
        var c = text.ToCharArray();
        var sindex = 329_515_292 + startIndex + 'E' + 'W' + 'J';
        for (int i = 0; i < c.Length; i++)
        {
            short s = (short)c[i];
            // Each char uses two successive counter values: its low byte is XORed with the first
            // and its high byte with the second, keeping the low eight bits; then the bytes swap.
            byte t = (byte)((s & 255) ^ sindex++), u = (byte)((s >> 8) ^ sindex++), tmp = u;
            u = t;
            t = tmp;
            c[i] = (char)(u << 8 | t);
        }
        return string.Intern(new string(c));
    }
}
