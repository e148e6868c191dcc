namespace ManagedSetupUI.Audio
{
    using System.Reflection;

    /// <summary>
    /// Helper extension methods.
    /// </summary>
    internal static class Extensions
    {
        #region Extension methods

        /// <summary>
        /// Gets an object property.
        /// </summary>
        /// <param name="instance">The parent object instance.</param>
        /// <param name="propertyName">The name of the desired property.</param>
        /// <returns>An object containing the value of the named property.</returns>
        public static object GetProperty(this object instance, string propertyName)
        {
            // Only non-public instance properties are found; a public property, a static one, or
            // an unknown name yields null rather than throwing, as does a null instance.
            return instance?.GetType()?.GetProperty(propertyName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(instance);
        }

        /// <summary>
        /// Gets an object field.
        /// </summary>
        /// <param name="instance">The parent object instance.</param>
        /// <param name="fieldName">The name of the desired field.</param>
        /// <returns>An object containing the value of the named field.</returns>
        public static object GetField(this object instance, string fieldName)
        {
            // Like GetProperty, this matches only non-public instance fields, so a missing or
            // public field returns null instead of raising an exception.
            return instance?.GetType()?.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(instance);
        }

        /// <summary>
        /// Invokes a method of a particular type
        /// </summary>
        /// <param name="type">The type that defines the method.</param>
        /// <param name="method">The name of the method.</param>
        /// <param name="instance">The instance of the containing object.
        /// If the method is static, this should be null.
        /// If the method is not static, these parameters should be instance data for the method.</param>
        /// <param name="parameters">An array of method parameter objects.</param>
        /// <returns>The object that the method returns.</returns>
        public static object Invoke(this System.Type type, string method, object instance, params object[] parameters)
        {
            // A null instance selects static lookup and any other value selects instance lookup,
            // so a non-public instance method can never be reached by passing null. An unmatched
            // name returns null, and an overloaded name makes GetMethod throw because no parameter
            // types are given.
            return type?.GetMethod(method, instance == null ?
                            BindingFlags.Static | BindingFlags.NonPublic :
                            BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(instance, parameters);
        }

        /// <summary>
        /// Creates an instance of an assembly.
        /// </summary>
        /// <param name="assembly">The assembly to instantiate.</param>
        /// <param name="name">The qualified name of the assembly instance.</param>
        /// <param name="parameters">An array of method parameter objects.</param>
        /// <returns>An instance of the object that the method returns.</returns>
        public static object CreateInstance(this Assembly assembly, string name, params object[] parameters)
        {
            // The second argument makes the type name match case-insensitively, and only
            // non-public constructors are considered. The parameters array picks the constructor
            // overload by its argument types, and a type that is not found yields null.
            return assembly?.CreateInstance(
                name,
                true,
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                parameters,
                null,
                null);
        }

        #endregion
    }
}
