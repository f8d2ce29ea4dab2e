// Stand-in for ToLua's LuaInterface: the members the wraps call, handing the Lua work on to MoonSharp.
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace LuaInterface
{
    public class LuaState
    {
        readonly Script script = new Script();
        StandardUserDataDescriptor descriptor;

        /// <summary>
        /// baseType is dropped here, while ToLua links the class to its base class.
        /// </summary>
        public void BeginClass(Type type, Type baseType, string name)
        {
            descriptor = new StandardUserDataDescriptor(type, InteropAccessMode.Default, name);
        }

        public void RegFunction(string name, Func<object, ScriptExecutionContext, CallbackArguments, object> fn)
        {
            descriptor.AddMetaMember(name, new ObjectCallbackMemberDescriptor(name, fn));
        }

        public void EndClass()
        {
            UserData.RegisterType(descriptor.Type, descriptor);
        }

        public object this[string name]
        {
            get { return script.Globals[name]; }
            set { script.Globals[name] = value; }
        }

        public object DoString(string chunk)
        {
            return script.DoString(chunk).ToObject();
        }
    }

    public static class ToLua
    {
        public static object op_ToString(object obj, ScriptExecutionContext context, CallbackArguments args)
        {
            return obj == null ? null : obj.ToString();
        }
    }
}

namespace DG.Tweening.Core
{
    // Stand-in for DOTween's ABSSequentiable, which the wrap names through typeof only.
    public class ABSSequentiable
    {
    }
}
