using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Unversal.Interfaces
{
    public class Singleton<T> where T : class
    {
        protected Singleton()
        {

        }
        public static T Instance
        {
            get
            {
                return SingletonCreator<T>.CreatorInstance;
            }
        }


        sealed class SingletonCreator<S> where S : class
#pragma warning disable CS0693 // Типовой параметр имеет то же имя, что и типовой параметр заключающего типа.
        {
#pragma warning restore CS0693 // Типовой параметр имеет то же имя, что и типовой параметр заключающего типа.

            public static S CreatorInstance { get { return instance; } }
            private static readonly S instance = (S)typeof(S).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, new Type[] { }, new ParameterModifier[] { }).Invoke(null);
        }
    }
}
