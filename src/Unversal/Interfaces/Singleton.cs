/*
 * Gives each subclass T one shared instance, built by reflection through T's non-public
 * parameterless constructor. The nested generic class holds it in a static readonly field, so the
 * instance is created when that nested type is first used.
 */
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
        {

            public static S CreatorInstance { get { return instance; } }
            /// <summary>
            /// If T has no such constructor, GetConstructor returns null and the first read of
            /// Instance fails in the type initializer.
            /// </summary>
            private static readonly S instance = (S)typeof(S).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, new Type[] { }, new ParameterModifier[] { }).Invoke(null);
        }
    }
}
