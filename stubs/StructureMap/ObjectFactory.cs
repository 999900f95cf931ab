// Stand-in for the static ObjectFactory facade of the old StructureMap 2.x API, which the shell
// calls and which StructureMap 4 no longer has; it hands every call on to a StructureMap 4.7.1
// Container.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static Container _container = new Container();

        /// <summary>
        /// Replaces the container with one built from the given registrations.
        /// </summary>
        public static void Initialize(Action<ConfigurationExpression> action)
        {
            _container = new Container(action);
        }

        public static T GetInstance<T>()
        {
            return _container.GetInstance<T>();
        }
    }
}
