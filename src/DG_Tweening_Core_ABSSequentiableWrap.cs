/*
 * Registers ABSSequentiable with a LuaState as a System.Object subclass whose only Lua member is
 * __tostring.
 */
using System;
using LuaInterface;

public class DG_Tweening_Core_ABSSequentiableWrap
{
	public static void Register(LuaState L)
	{
		L.BeginClass(typeof(DG.Tweening.Core.ABSSequentiable), typeof(System.Object), null);
		L.RegFunction("__tostring", LuaInterface.ToLua.op_ToString);
		L.EndClass();
	}
}
