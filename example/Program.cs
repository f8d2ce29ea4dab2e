// The host's part: plays the launcher in the game folder, or runs a Lua chunk with the wrap registered.
using LuaInterface;
using UnityEngine.UI;

class Program
{
    static void Main(string[] args)
    {
        if (args.Length > 1 && args[0] == "--lua")
            RunLua(args[1]);
        else
            RunLauncher(args);
    }

    static void RunLauncher(string[] args)
    {
        updatefile launcher = new updatefile { uptext = new Text(), slider = new Slider() };
        if (args.Length > 0)
            launcher.UpdateUrl = args[0];
        launcher.Play();
    }

    static void RunLua(string chunk)
    {
        LuaState L = new LuaState();
        DG_Tweening_Core_ABSSequentiableWrap.Register(L);
        L["seq"] = new DG.Tweening.Core.ABSSequentiable();
        L.DoString(chunk);
    }
}
