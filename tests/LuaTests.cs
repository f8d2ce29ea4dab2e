/*
 * Registers the wrap on a LuaState, then checks that Lua's tostring on a stored instance gives the
 * type's full name.
 */
using DG.Tweening.Core;
using LuaInterface;
using Xunit;

public class LuaTests
{
    [Fact]
    public void ToStringGivesTheInstancesText()
    {
        LuaState L = new LuaState();
        DG_Tweening_Core_ABSSequentiableWrap.Register(L);
        L["seq"] = new ABSSequentiable();
        Assert.Equal("DG.Tweening.Core.ABSSequentiable", L.DoString("return tostring(seq)"));
    }
}
