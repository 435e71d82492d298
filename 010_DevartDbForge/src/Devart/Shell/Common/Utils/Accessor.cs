/*
 * Reaches members of objects and types by name through reflection, non-public and inherited ones
 * included: it creates instances, invokes methods, reads and writes fields and properties, and
 * replaces field or property values with different ones. Lookups climb from the given or runtime
 * type up to, but not including, object, and the first match found wins. The public overloads
 * funnel into CreateInstance(Type, ...), InvokeEx, GetEx, Set(object, Type, ...) and GetMember.
 * Each of these unwraps TargetInvocationException so callers see the target's own exception.
 */
namespace Devart.Shell.Common.Utils {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public static class Accessor {
        public static T CreateInstance<T>(string assemblyName, string typeName, params object[] parameters) {
            // Assembly.Load takes an assembly name, and the type is then resolved by full name
            // inside that assembly.
            Assembly assembly = Assembly.Load(assemblyName);
            return Devart.Shell.Common.Utils.Accessor.CreateInstance<T>(assembly, typeName, parameters);
        }

        public static T CreateInstance<T>(Assembly assembly, string typeName, params object[] parameters) {
            // With throwOnError true and ignoreCase false, an unknown or differently cased
            // typeName throws TypeLoadException here instead of passing a null type on.
            Type type = assembly.GetType(typeName, true, false);
            return Devart.Shell.Common.Utils.Accessor.CreateInstance<T>(type, parameters);
        }

        public static T CreateInstance<T>(Type type, params object[] parameters) {
            // Constructor lookup uses the arguments' runtime types, and a null argument is looked
            // up as object; for example, ("x", null) searches with the types (string, object).
            Type[] types = Type.EmptyTypes;
            if (parameters != null && parameters.Length > 0) {
                types = new Type[parameters.Length];
                for (int i = 0; i < parameters.Length; ++i) {
                    types[i] = (parameters[i] == null) ? typeof(object) : parameters[i].GetType();
                }
            }
            // Non-public constructors are included, so private constructors can be called; if no
            // constructor matches, MissingMethodException is thrown instead of returning null.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            if (ctor == null) {
                throw new MissingMethodException("The constructor could not be found.");
            }
            try {
                return (T)ctor.Invoke(parameters);
            }
            catch (TargetInvocationException ex) {
                // Rethrows the constructor's own exception instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// The search starts at the runtime type of instance, and the method found is invoked on
        /// that instance.
        /// </summary>
        public static T Invoke<T>(object instance, string methodName, params object[] parameters) {
            return Devart.Shell.Common.Utils.Accessor.InvokeEx<T>(instance, null, methodName, null, parameters);
        }

        /// <summary>
        /// No instance is passed, so only a static method can be invoked successfully through this
        /// overload.
        /// </summary>
        public static T Invoke<T>(Type type, string methodName, params object[] parameters) {
            return Devart.Shell.Common.Utils.Accessor.InvokeEx<T>(null, type, methodName, null, parameters);
        }

        public static T Invoke<T>(Assembly assembly, string typeName, string methodName, params object[] parameters) {
            Type type = assembly.GetType(typeName, true, false);
            return Devart.Shell.Common.Utils.Accessor.InvokeEx<T>(null, type, methodName, null, parameters);
        }

        public static void InvokeVoid(object instance, string methodName, params object[] parameters) {
            // The result is discarded; a void method returns null through Invoke, which the cast
            // to object accepts.
            Devart.Shell.Common.Utils.Accessor.InvokeEx<object>(instance, null, methodName, null, parameters);
        }

        public static void InvokeVoid(Type type, string methodName, params object[] parameters) {
            Devart.Shell.Common.Utils.Accessor.InvokeEx<object>(null, type, methodName, null, parameters);
        }

        /// <summary>
        /// types supplies the generic arguments that close each generic method named methodName
        /// before its parameters are compared.
        /// </summary>
        public static T InvokeGeneric<T>(object instance, string methodName, Type[] types, params object[] parameters) {
            return Devart.Shell.Common.Utils.Accessor.InvokeEx<T>(instance, null, methodName, types, parameters);
        }

        public static T Get<T>(object instance, string memberName) {
            return Devart.Shell.Common.Utils.Accessor.GetEx<T>(instance, null, memberName);
        }

        public static T Get<T>(Type type, string memberName) {
            return Devart.Shell.Common.Utils.Accessor.GetEx<T>(null, type, memberName);
        }

        public static T Get<T>(Assembly assembly, string typeName, string memberName) {
            Type type = assembly.GetType(typeName, true, false);
            return Devart.Shell.Common.Utils.Accessor.GetEx<T>(null, type, memberName);
        }

        public static void Set(object instance, string memberName, object value) {
            Devart.Shell.Common.Utils.Accessor.Set(instance, null, memberName, value);
        }

        public static void Set(Type type, string memberName, object value) {
            Devart.Shell.Common.Utils.Accessor.Set(null, type, memberName, value);
        }

        public static void Set(Assembly assembly, string typeName, string memberName, object value) {
            Type type = assembly.GetType(typeName, true, false);
            Devart.Shell.Common.Utils.Accessor.Set(null, type, memberName, value);
        }

        /// <summary>
        /// A null type falls back to instance's runtime type, so at least one of the two must be
        /// non-null; static members are set by passing a type and a null instance.
        /// </summary>
        public static void Set(object instance, Type type, string memberName, object value) {
            if (type == null) {
                type = instance.GetType();
            }
            // GetMember throws MissingMemberException when the hierarchy has no field or property
            // of that name, so the code below sees only a field or a property.
            MemberInfo member = Devart.Shell.Common.Utils.Accessor.GetMember(type, memberName);
            try {
                FieldInfo field = member as FieldInfo;
                if (field != null) {
                    field.SetValue(instance, value);
                    return;
                }
                PropertyInfo property = member as PropertyInfo;
                if (property != null) {
                    property.SetValue(instance, value, null);
                    return;
                }
            }
            catch (TargetInvocationException ex) {
                // Unwraps an exception thrown by a property setter.
                throw ex.InnerException;
            }
            throw new InvalidOperationException();
        }

        public static void ChangeObjectFieldValues<T>(T obj) {
            // Changes every field in the hierarchy whose type ChangeValueOnType handles, with no
            // exclusions and no callback for the rest.
            Devart.Shell.Common.Utils.Accessor.ChangeObjectFieldValues<T>(obj, null, new string[] { });
        }

        public static void ChangeObjectFieldValues<T>(T obj, Devart.Shell.Common.Utils.Accessor.SpecificTypeChecking specificTypeCheckingMethod, params string[] excepts) {
            // Fields come from obj's runtime type and every base type, private ones included.
            FieldInfo[] fields = Devart.Shell.Common.Utils.Accessor.GetFields<System.Object>(obj);
            foreach (FieldInfo field in fields) {
                // excepts holds exact, case-sensitive field names to leave untouched.
                if ((excepts == null) || (Array.IndexOf(excepts, field.Name) == -1)) {
                    object oldValue = field.GetValue(obj);
                    Type fieldType = field.FieldType;
                    // A Nullable<T> type is named "Nullable`1", so such a field is changed as its
                    // underlying type; for example, an int? field holding null gets 1 from the
                    // Int32 branch.
                    if (fieldType.Name.StartsWith("Nullable")) {
                        fieldType = Nullable.GetUnderlyingType(field.FieldType);
                    }
                    object newValue = Devart.Shell.Common.Utils.Accessor.ChangeValueOnType(fieldType, oldValue);
                    // A null result means the type is not handled; the field keeps its old value,
                    // and the callback, if any, receives the field.
                    if (newValue == null) {
                        if (specificTypeCheckingMethod != null) {
                            specificTypeCheckingMethod(field);
                        }
                    }
                    else {
                        field.SetValue(obj, newValue);
                    }
                }
            }
        }

        public static void ChangeObjectPropertyValues<T>(T obj, Devart.Shell.Common.Utils.Accessor.SpecificTypeCheckingProperty specificTypeCheckingMethod, params string[] excepts) {
            // Only public instance properties with public getters and setters, and no indexers, are
            // changed, unlike the field variant, which also reaches private members.
            IEnumerable<PropertyInfo> properties = obj.GetType()
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(e => e.CanRead && e.CanWrite)
                .Where(e => e.GetIndexParameters().Length == 0)
                .Where(e => e.GetGetMethod(true).IsPublic)
                .Where(e => e.GetSetMethod(true).IsPublic);
            foreach (PropertyInfo property in properties) {
                if ((excepts == null) || (Array.IndexOf(excepts, property.Name) == -1)) {
                    object oldValue = property.GetValue(obj, null);
                    Type fieldType = property.PropertyType;
                    if (fieldType.Name.StartsWith("Nullable")) {
                        fieldType = Nullable.GetUnderlyingType(property.PropertyType);
                    }
                    object newValue = Devart.Shell.Common.Utils.Accessor.ChangeValueOnType(fieldType, oldValue);
                    // When newValue is null and no callback is given, control reaches the else
                    // branch and null is written to the property.
                    if (newValue == null && specificTypeCheckingMethod != null) {
                        specificTypeCheckingMethod(property);
                    }
                    else {
                        property.SetValue(obj, newValue, null);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the branch by type.Name alone, ignoring the namespace. Each handled type gets a
        /// value different from oldValue, except DateTime, which always gets one constant, and
        /// Guid, which gets a freshly generated value. A null return means the type is not handled.
        /// </summary>
        private static object ChangeValueOnType(Type type, object oldValue) {
            switch (type.Name) {
                case "Boolean":
                    // A null old value, as in an unset bool?, gives true; otherwise the value is
                    // negated.
                    return (oldValue == null) || !((System.Boolean)oldValue);
                case "Byte":
                case "Int16":
                case "Int32":
                case "Int64":
                case "SByte":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                    // Zero of any of these types gives 1; any other value gives 0.
                    int newInteger = ((oldValue != null) && !Convert.ToDecimal(oldValue).Equals(0M)) ? 0 : 1;
                    // Convert.ChangeType boxes the result as the member's exact type, for example
                    // a byte 1 for a Byte field, which SetValue needs because it does not narrow
                    // an int.
                    return Convert.ChangeType(newInteger, type);
                case "Char":
                    // 'a' becomes 'b'; any other char, or null, becomes 'a'.
                    return (oldValue == null) || ((System.Char)oldValue == 'a') ? 'b' : 'a';
                case "Decimal":
                    // Zero or null gives 0.1; any other value, for example 2.5, gives 0.
                    System.Decimal newDecimal = ((oldValue == null) || ((System.Decimal)oldValue).Equals(0.0M)) ? 0.1M : 0.0M;
                    return newDecimal;
                case "Double":
                case "Single":
                    // The result has the member's own type (double or float).
                    object newFloatingPoint = (oldValue == null) || Convert.ToDouble(oldValue).Equals(0.0) ? 0.1 : 0.0;
                    // For example, a Single holding 0.1f converts to a nonzero double, so 0.0 is
                    // chosen and converted back to 0f.
                    return Convert.ChangeType(newFloatingPoint, type);
                case "String":
                case "Object":
                    // A member typed object also lands here and gets a string whatever it held:
                    // null or "clone test" becomes "hello world", and anything else becomes "clone
                    // test".
                    object newText = (oldValue != null) && !"clone test".Equals(oldValue) ? "clone test" : "hello world";
                    return newText;
                case "DateTime":
                    return new DateTime(2009, 8, 27);
                case "Guid":
                    return Guid.NewGuid();
            }
            // Enums, other structs and other classes reach this point.
            return null;
        }

        /// <summary>
        /// Returns the first field, derived levels first, whose name equals name or, when namePart
        /// is true, contains it; for example, "count" with namePart matches "_count". Returns null
        /// when nothing matches.
        /// </summary>
        public static FieldInfo GetField(object obj, string name, bool namePart) {
            FieldInfo[] allFields = Devart.Shell.Common.Utils.Accessor.GetFields<System.Object>(obj);
            // GetFields returns null when obj's runtime type is object itself.
            if (allFields != null) {
                foreach (FieldInfo field in allFields) {
                    if ((field.Name == name) || (namePart && (field.Name.Contains(name)))) { 
                        return field;
                    }
                }
            }
            return null;
        }

        public static FieldInfo[] GetFields<T>(T obj) {
            Type type = obj.GetType();
            FieldInfo[] fields = null;
            // DeclaredOnly at each level keeps inherited fields from being collected twice; for
            // class B : A, the result lists B's fields followed by A's.
            while (type != typeof(object)) {
                FieldInfo[] foundFields = type.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (fields == null) {
                    fields = foundFields;
                }
                else {
                    int oldSize = fields.Length;
                    // Grows the array and appends this level's fields after those already
                    // gathered.
                    Array.Resize(ref fields, oldSize + foundFields.Length);
                    foundFields.CopyTo(fields, oldSize);
                }
                type = type.BaseType;
            }
            return fields;
        }

        private static T InvokeEx<T>(object instance, Type type, string methodName, Type[] types, params object[] parameters) {
            if (type == null) {
                type = instance.GetType();
            }
            while (type != typeof(object)) {
                try {
                    // Without DeclaredOnly, each level lists inherited methods as well as declared
                    // ones; the first candidate in reflection order whose parameters accept the
                    // arguments is invoked.
                    foreach (MethodInfo foundMethod in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                        if (foundMethod.Name != methodName) {
                            continue;
                        }
                        MethodInfo method = foundMethod;
                        if (foundMethod.IsGenericMethod && types != null) {
                            method = foundMethod.MakeGenericMethod(types);
                        }
                        ParameterInfo[] methodParameters = method.GetParameters();
                        int parameterCount = methodParameters == null ? 0 : methodParameters.Length;
                        int argumentCount = parameters == null ? 0 : parameters.Length;
                        // Candidates are filtered by parameter count first, and params arrays are
                        // not expanded, so a params method needs its array passed as one argument.
                        if (parameterCount != argumentCount) {
                            continue;
                        }
                        bool match = true;
                        int i = 0;
                        // A null argument matches any parameter. Otherwise the argument's runtime
                        // type must equal or be assignable to the parameter type, or the parameter
                        // must be by reference to exactly that type; for example, an int argument
                        // matches a ref int parameter (System.Int32&).
                        while (i < parameterCount) {
                            if (parameters[i] != null) {
                                Type parameterType = methodParameters[i].ParameterType;
                                Type argumentType = parameters[i].GetType();
                                if (parameterType != argumentType && !parameterType.IsAssignableFrom(argumentType) && (!parameterType.IsByRef || parameterType.FullName.TrimEnd('&') != argumentType.FullName)) {
                                    match = false;
                                    break;
                                }
                            }
                            ++i;
                        }
                        if (match) {
                            // MethodInfo.Invoke writes ref and out results back into the
                            // parameters array.
                            return (T)method.Invoke(instance, parameters);
                        }
                    }
                }
                catch (TargetInvocationException ex) {
                    throw ex.InnerException;
                }
                // No candidate matched at this level, so the search repeats on the base type until
                // object is reached.
                type = type.BaseType;
            }
            throw new MissingMethodException(string.Format("The method '{0}' could not be found.", methodName));
        }

        private static T GetEx<T>(object instance, Type type, string memberName) {
            if (type == null) {
                type = instance.GetType();
            }
            MemberInfo member = Devart.Shell.Common.Utils.Accessor.GetMember(type, memberName);
            FieldInfo field = member as FieldInfo;
            try {
                if (field != null) {
                    // The cast unboxes or casts the stored value, so T must fit it; for example,
                    // Get<int> works on an int field.
                    return (T)field.GetValue(instance);
                }
                PropertyInfo property = member as PropertyInfo;
                if (property != null) {
                    return (T)property.GetValue(instance, null);
                }
            }
            catch (TargetInvocationException ex) {
                throw ex.InnerException;
            }
            throw new InvalidOperationException();
        }

        private static MemberInfo GetMember(Type type, string memberName) {
            while (type != typeof(object)) {
                // At each level a field takes precedence over a property of the same name, and a
                // member on a derived level hides one on a base. Private base members are still
                // found because each base type is searched directly.
                FieldInfo field = type.GetField(memberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) {
                    return field;
                }
                PropertyInfo property = type.GetProperty(memberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null) {
                    return property;
                }
                type = type.BaseType;
            }
            throw new MissingMemberException(string.Format("The member '{0}' could not be found.", memberName));
        }

        /// <summary>
        /// Receives each field whose type ChangeValueOnType does not handle.
        /// </summary>
        public delegate void SpecificTypeChecking(FieldInfo field);
        /// <summary>
        /// Receives each property whose type ChangeValueOnType does not handle.
        /// </summary>
        public delegate void SpecificTypeCheckingProperty(PropertyInfo field);
    }
}
