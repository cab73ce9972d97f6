using System.Diagnostics.Eventing.Reader;
using System.Runtime.InteropServices;
/// <summary>
/// The method name doubles as the exported entry point, so renaming any extern in this file breaks
/// the binding with EntryPointNotFoundException at first call.
/// </summary>
public class ykjpoiag
{
    /// <summary>
    /// AppKeyX.dll must be resolvable from the process search path, or the first call throws
    /// DllNotFoundException.
    /// </summary>
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool hntwcmrw(int x, int y);
}
public class yluqxhpv
{
    /// <summary>
    /// StdCall must match the native export, or the stack is unbalanced on return.
    /// </summary>
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int axfhulqn(int x);
}
public class yohfuwow
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int iutgvaqt(int x);
}
public class ypitnefx
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool qhmblfmq(int x, int y);
}
public class yqguzjvj
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int vkypezqp(int x);
}
public class yqvqessv
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool mhfuiekv(int x, int y);
}
public class yrhgmcxx
{
    /// <summary>
    /// Void, parameterless exports give no result back, so any native failure surfaces only as an
    /// exception or not at all.
    /// </summary>
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void qnzhzckp();
}
public class yxvbxylg
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void cuyylmkr();
}
public class zdzwdljr
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void yscfhxcc();
}
public class zeynacwt
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int ndjenyla(int x);
}
public class zfvksnke
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void nusuyqcd();
}
public class zhpprjij
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void qogkiewf();
}
public class zikuripi
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int hshynuhk(int x);
}
public class zizdrgpo
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int uiyikdvh(int x);
}
public class zjqgttuv
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void nerlqrbb();
}
public class znhsvgxp
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void lpeqqamd();
}
public class zousipkd
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void eczmeema();
}
public class zpvkwzyh
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int xhtktbnl(int x);
}
public class zzydziyo
{
    [DllImport("AppKeyX.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern int lzeqnqbp(int x);
}
