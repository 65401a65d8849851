namespace Lanbenia.Designers.Utils {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security.Cryptography;

    /// <summary>
    /// Gives static access to basic CLR reflection API.
    /// </summary>
    internal static class ReflectionUtil {

		/// <summary>
		/// Adds an event handler for events being raised by the provided event owner.
		/// </summary>
		/// <typeparam name="T">Type of <paramref name="eventHandler"/>.</typeparam>
		/// <param name="eventOwner">Event owner providing a public non-static event member with the provided name
		/// and a delegate type being assignable from the provided <paramref name="eventHandler"/>'s delegate type.</param>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventHandler"><see cref="EventHandler">EventHandler</see> to be added.</param>
		/// <returns><see langword="true"/> if the <paramref name="eventHandler"/> was successfully added.</returns>
		/// <example><code language="cs">
		/// EventHandler eventHandler = new EventHandler(resources_CollectionChanged);
		/// if(ReflectionUtil.AddEventHandler(resources, "CollectionChanged", eventHandler)) {
		///     return;}
		/// resources.CollectionChanged += eventHandler;
		/// </code></example>
		/// <remarks><paramref name="eventOwner"/> <see cref="Type"/> must provide a public non-static event member specified
		/// by <paramref name="eventName"/>. The event must use a delegate <see cref="Type"/> being compatible with the
		/// provided <paramref name="eventHandler"/>'s delegate <see cref="Type"/> and must provide a public <see cref="EventInfo.AddMethod">AddMethod</see>
		/// accessor for adding an event handler to it.</remarks>
		public static bool AddEventHandler<T>(object eventOwner, string eventName, T eventHandler) where T : class {
			// The "is Delegate" check rejects non-delegate handlers, which T's class constraint
			// alone would allow.
			if(eventOwner != null && eventName != null && eventHandler is Delegate) {
				// NonPublic is included, so internal events are reachable despite the documented
				// public-only requirement.
				EventInfo eventInfo = eventOwner.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				// The check is that T can take the event's handler type, e.g. T = Delegate accepts
				// any event, while T = EventHandler rejects EventHandler<T2> events.
				if(eventInfo != null && typeof(T).IsAssignableFrom(eventInfo.EventHandlerType)) {
					// true also returns non-public accessors.
					MethodInfo eventAddMethodInfo = eventInfo.GetAddMethod(true);
					if(eventAddMethodInfo != null) {
						// Exceptions thrown by the accessor are wrapped in
						// TargetInvocationException and are not caught here.
						eventAddMethodInfo.Invoke(eventOwner, new object[] { eventHandler });
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Removes an event handler from the provided event owner.
		/// </summary>
		/// <typeparam name="T">Type of <paramref name="eventHandler"/>.</typeparam>
		/// <param name="eventOwner">Event owner providing a public non-static event member with the provided name
		/// and a delegate type being assignable from the provided <paramref name="eventHandler"/>'s delegate type.</param>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventHandler"><see cref="EventHandler">EventHandler</see> to be added.</param>
		/// <returns><see langword="true"/> if the <paramref name="eventHandler"/> was successfully removed.</returns>
		/// <example><code language="cs">
		/// EventHandler eventHandler = new EventHandler(resources_CollectionChanged);
		/// if(ReflectionUtil.RemoveEventHandler(resources, "CollectionChanged", eventHandler)) {
		///     return;}
		/// resources.CollectionChanged += eventHandler;
		/// </code></example>
		/// <remarks><paramref name="eventOwner"/> <see cref="Type"/> must provide a public non-static event member specified
		/// by <paramref name="eventName"/>. The event must use a delegate <see cref="Type"/> being compatible with the
		/// provided <paramref name="eventHandler"/>'s delegate <see cref="Type"/> and must provide a public <see cref="EventInfo.RemoveMethod">RemoveMethod</see>
		/// accessor for removing an event handler from it.</remarks>
		public static bool RemoveEventHandler<T>(object eventOwner, string eventName, T eventHandler) where T : class {
			// Same lookup rules as AddEventHandler, but through the remove accessor.
			if(eventOwner != null && eventName != null && eventHandler is Delegate) {
				EventInfo eventInfo = eventOwner.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				if(eventInfo != null && typeof(T).IsAssignableFrom(eventInfo.EventHandlerType)) {
					MethodInfo eventRemoveMethodInfo = eventInfo.GetRemoveMethod(true);
					if(eventRemoveMethodInfo != null) {
						eventRemoveMethodInfo.Invoke(eventOwner, new object[] { eventHandler });
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Removes all occurences of an event handler from the provided event owner.
		/// </summary>
		/// <typeparam name="T">Type of <paramref name="eventHandler"/>.</typeparam>
		/// <param name="eventOwner">Event owner providing a public non-static event member with the provided name
		/// and a delegate type being assignable from the provided <paramref name="eventHandler"/>'s delegate type.</param>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventHandler"><see cref="EventHandler">EventHandler</see> to be added.</param>
		/// <returns>Number of removed <paramref name="eventHandler"/> attachements.</returns>
		/// <remarks><paramref name="eventOwner"/> <see cref="Type"/> must provide a public non-static event member specified
		/// by <paramref name="eventName"/>. The event must use a delegate <see cref="Type"/> being compatible with the
		/// provided <paramref name="eventHandler"/>'s delegate <see cref="Type"/> and must provide a public <see cref="EventInfo.RemoveMethod">RemoveMethod</see>
		/// accessor for removing an event handler from it.</remarks>
		public static int RemoveAllEventHandlers<T>(object eventOwner, string eventName, T eventHandler) where T: class {
			int removedEventHandlers = 0;
			if(eventOwner != null && eventName != null && eventHandler is Delegate) {
				// Reads the event's backing field, which exists only for field-like events; for
				// custom events the list is empty and nothing is removed.
				Delegate[] eventAttachments = GetInvocationList(eventOwner, eventName);
				if (eventAttachments != null) {
					for (int invocationIndex = 0; invocationIndex < eventAttachments.Length; invocationIndex++) {
						// Delegate equality compares target and method, so each matching entry in
						// the list triggers one removal, e.g. a handler attached twice gives 2.
						if (eventHandler.Equals(eventAttachments[invocationIndex])) {
							if (RemoveEventHandler(eventOwner, eventName, eventHandler)) {
								removedEventHandlers++;
							}
						}
					}
				}
			}
			return removedEventHandlers;
		}

		/// <summary>
		/// Gets the invocation list of the event handlers being attached to the provided event owner's event
		/// specified by its name.
		/// </summary>
		/// <param name="eventOwner">Event owner providing a public non-static event member with the provided name.</param>
		/// <param name="eventName">Event name.</param>
		/// <returns>Invocation list of <see cref="Delegate">Delegates</see>.</returns>
		/// <remarks><paramref name="eventOwner"/> <see cref="Type"/> must provide a public non-static event member specified
		/// by <paramref name="eventName"/>. The event must use a compatible delegate <see cref="Type"/> containing a public
		/// <see cref="GetInvocationList">GetInvocationList</see> method for getting an <paramref name="eventName"/>'s attached
		/// event delegates.</remarks>
		public static Delegate[] GetInvocationList(object eventOwner, string eventName) {
			if(eventOwner != null && eventName != null) {
				// Looks up a field with the event's name, which is where the compiler stores a
				// field-like event's delegate.
				FieldInfo eventFieldInfo = eventOwner.GetType().GetField(eventName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
				if(eventFieldInfo != null) {
					Delegate eventHandler = eventFieldInfo.GetValue(eventOwner) as Delegate;
					if(eventHandler != null) {
						// No handler attached yields an empty array rather than null, so callers
						// can loop directly.
						return (Delegate[])typeof(Delegate).GetMethod("GetInvocationList").Invoke(eventHandler, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, null, null);
					}
				}
			}
			return new Delegate[] {};
		}

		/// <summary>
		/// Gets the private field value of type T contained by the provided instance's defining <see cref="Type"/> (i.e.
		/// declared private and not inherited or overridden).
		/// </summary>
		/// <typeparam name="T">Type of <see cref="private void"/> field value</typeparam>
		/// <param name="ownerInstance">Object for which the value is returned. If the field is
		/// <see cref="BindingFlags.Static">static</see>, <paramref name="ownerInstance"/> is ignored.</param>
		/// <param name="fieldName"><see cref="private"/> field name.</param>
		/// <returns><see cref="private"/> field value or <code>default(T)</code> if there's no such <see cref="private"/> field.</returns>
		/// <remarks>Implements access to <paramref name="fieldName"/> using
		/// <see href="http://msdn.microsoft.com/en-us/library/ewdhfkk4.aspx">FieldInfo.GetValue(object)</see></remarks>
		public static T GetDeclaredFieldValue<T>(object ownerInstance, string fieldName) {
			if(ownerInstance != null && fieldName != null) {
				// DeclaredOnly limits the search to the runtime type itself, so a field declared
				// in a base class is not found.
				FieldInfo fieldInfo = ownerInstance.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if(fieldInfo != null) {
					object fieldValue = fieldInfo.GetValue(ownerInstance);
					// Any mismatch in type, or a null value, gives default(T) instead of an
					// exception.
					if(fieldValue is T) {
						return (T)fieldValue;
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// Invokes a method of the provided instance's defining <see cref="Type"/>.
		/// </summary>
		/// <typeparam name="T">Type of returned method value.</typeparam>
		/// <param name="ownerInstance">Object for which the method is invoked. If the method is
		/// <see cref="BindingFlags.Static">static</see>, <paramref name="ownerInstance"/> is ignored.</param>
		/// <param name="methodName">Method name.</param>
		/// <param name="arguments">An argument list for the method call.</param>
		/// <returns><see cref="public"/> or <see cref="private"/> field value or <code>default(T)</code> if there's no such field.</returns>
		/// <remarks>Implements access to <paramref name="methodName"/> using
		/// <see href="http://msdn.microsoft.com/en-us/library/wb8ka9f2.aspx">MethodInfo.Invoke(object, object[])</see></remarks>
		public static T InvokeMethod<T>(object ownerInstance, string methodName, params object[] arguments) {
			if(ownerInstance != null && methodName != null) {
				// DeclaredOnly excludes inherited methods, and an overloaded name throws
				// AmbiguousMatchException.
				MethodInfo methodInfo = ownerInstance.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if(methodInfo != null) {
					// A null argument list becomes an empty one, which matches only a
					// parameterless method.
					object value = methodInfo.Invoke(ownerInstance, arguments != null ? arguments : new object[] { });
					if(value is T) {
						return (T)value;
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// Gets the property value of type T of the provided instance's defining <see cref="Type"/> (i.e. declared and not
		/// inherited or overridden, or with <see cref="private">private</see> accessors).
		/// </summary>
		/// <typeparam name="T">Type of <see cref="private void"/> field value</typeparam>
		/// <param name="ownerInstance">Object for which the value is returned. If the property is
		/// <see cref="BindingFlags.Static">static</see>, <paramref name="ownerInstance"/> is ignored.</param>
		/// <param name="propertyName">Property name.</param>
		/// <returns>Property value or <code>default(T)</code> if:<p /><list type="bullet"><item>there's no such
		/// property, or</item><item>the property is write-only, or</item><item>the property GetMethod returned a value not
		/// corresponding with T, or</item><item>the property's GetMethod or return value is <see langword="null"/>.</item></list></returns>
		/// <remarks>Implements access to <paramref name="propertyName"/> using the <see href="http://msdn.microsoft.com/en-us/library/19y8f7t5.aspx">
		/// PropertyInfo.GetValue method</see> getting <paramref name="propertyName"/>'s<p /><code>PropertyInfo.GetMethod.Invoke</code>
		/// </p>(<paramref name="ownerInstance"/>, <see langword="null"/>).<p /></remarks>
		public static T GetDeclaredPropertyValue<T>(object ownerInstance, string propertyName) {
			if(ownerInstance != null && propertyName != null) {
				// DeclaredOnly again: properties declared in a base class of the runtime type are
				// not found.
				PropertyInfo propertyInfo = ownerInstance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if(propertyInfo != null) {
					// true allows non-public getters.
					MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
					if(getMethodInfo != null) {
						object propertyValue = getMethodInfo.Invoke(ownerInstance, new object[] { });
						if(propertyValue is T) {
							return (T)propertyValue;
						}
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// Sets the property value of type T of the provided instance's defining <see cref="Type"/> (i.e. declared and not
		/// inherited or overridden, or with <see cref="private">private</see> accessors).
		/// </summary>
		/// <typeparam name="T">Type of <see cref="private void"/> field value</typeparam>
		/// <param name="ownerInstance">Object for which the value is returned. If the property is
		/// <see cref="BindingFlags.Static">static</see>, <paramref name="ownerInstance"/> is ignored.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="value">Property value to be set.</param>
		/// <remarks>Implements access to <paramref name="propertyName"/> using the <see href="http://msdn.microsoft.com/en-us/library/19y8f7t5.aspx">
		/// PropertyInfo.GetValue method</see> getting <paramref name="propertyName"/>'s<p /><code>PropertyInfo.SetMethod.Invoke</code>
		/// </p>(<paramref name="ownerInstance"/>, <paramref name="value"/>).<p /></remarks>
		public static void SetDeclaredPropertyValue<T>(object ownerInstance, string propertyName, T value) {
			if(ownerInstance != null && propertyName != null) {
				PropertyInfo propertyInfo = ownerInstance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				// The check lets a value of a derived T be set, e.g. T = string into an object
				// property.
				if(propertyInfo != null && propertyInfo.PropertyType.IsAssignableFrom(typeof(T))) {
					MethodInfo setMethodInfo = propertyInfo.GetSetMethod(true);
					if(setMethodInfo != null) {
						// Properties without a setter are silently left unchanged.
						setMethodInfo.Invoke(ownerInstance, new object[] { value });
					}
				}
			}
		}

		public static string GetPublicPropertiesString(object obj, params string[] propertyNames) {
			if(obj != null) {
				PropertyInfo[] propertyInfos = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance );
				if(propertyInfos != null) {
					List<string> maps = new List<string>();
					foreach(PropertyInfo propertyInfo in propertyInfos) {
						// A null name list means every public instance property is included.
						if(propertyNames == null || propertyNames.Contains(propertyInfo.Name)) {
							MethodInfo getMethodInfo = propertyInfo.GetGetMethod(true);
							if(getMethodInfo != null) {
								// Each property gives "[Name=\"value\"]", e.g. "[Text=\"Scan\"]";
								// a getter that throws or needs indexer arguments stops the whole
								// method.
								maps.Add(string.Format("[{0}=\"{1}\"]", propertyInfo.Name, getMethodInfo.Invoke(obj, new object[] { })));
							}
						}
					}
					// Example result: "__TextBlock: [Text=\"Scan\"]/[Width=\"NaN\"]".
					return string.Format("__{0}: {1}", obj.GetType().Name, string.Join("/", maps.ToArray()));
				}
			}
			return null;
		}

		/// <summary>
		/// Makes a shallow copy of the provided source.
		/// </summary>
		/// <typeparam name="T">Type of source to copy.</typeparam>
		/// <param name="source">Source instance to copy.</param>
		/// <param name="excludedProperties">An array of excluded property names.</param>
		/// <returns>A copy of <paramref name="source"/>.</returns>
		/// <remarks>Implements <see href="http://msdn.microsoft.com/en-us/library/ms173402.aspx">shallow copying</see>
		/// by setting each publicly defined property of a publicly instantiatable <paramref name="source"/>'s type
		/// with a gettable and settable value of the <paramref name="source"/> to the return value of
		/// <paramref name="source"/>'s getter, unless the property is excluded.</remarks>
		public static T ShallowCopy<T>(T source, params string[] excludedProperties) where T : class, new() {
			// Requires a public parameterless constructor, and copies only the properties visible
			// on T, not those of the runtime type.
			T copy = new T();
			PropertyInfo[] propertyInfos = typeof(T).GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach(PropertyInfo propertyInfo in propertyInfos) {
				// Only properties with both a setter and a getter are copied; reference values are
				// shared with the source, not cloned.
				MethodInfo instanceSetMethodInfo = propertyInfo.GetSetMethod(true);
				if(instanceSetMethodInfo != null) {
					MethodInfo instanceGetMethodInfo = propertyInfo.GetGetMethod(true);
					if(instanceGetMethodInfo != null) {
						if(excludedProperties == null || !excludedProperties.Contains(propertyInfo.Name)) {
							// Indexed properties would fail here since no index arguments are
							// passed.
							object instanceGetValue = instanceGetMethodInfo.Invoke(source, new object[] { });
							instanceSetMethodInfo.Invoke(copy, new object[] { instanceGetValue });
						}
					}
				}
			}
			return copy;
		}
		
		/// <summary>
		/// Gets the <see cref="Type"/> in the provided assembly <paramref name="containingAssemby"/> with the provided
		/// namespace qualified name <paramref name="namespaceQualifiedTypeName"/>.
		/// </summary>
		/// <param name="containingAssembly">Assembly containing the <see cref="Type"/>.</param>
		/// <param name="namespaceQualifiedTypeName">Namespace qualified name of the <see cref="Type"/> to get.</param>
		/// <returns><see cref="Type"/> found in the provided assembly <paramref name="containingAssemby"/> and with the
		/// provided namespace qualified name <paramref name="namespaceQualifiedTypeName"/>.</returns>
		/// <remarks>This method provides access to a <see href="http://msdn.microsoft.com/en-us/library/1009fa28.aspx">System.Type</see>
		/// in an <see link="http://msdn.microsoft.com/en-us/library/1009fa28.aspx">System.Reflection.Assembly</see>. The
		/// second parameter of the <see href="http://msdn.microsoft.com/en-us/library/w3f99sx1.aspx">Type.GetType</see>
		/// method is set to false in order for no exception to be thrown if the type can't be found.</remarks>
		public static Type GetAssemblyType(Assembly containingAssembly, string namespaceQualifiedTypeName) {
			if(containingAssembly != null && namespaceQualifiedTypeName != null) {
				try {
					// false turns "not found" into null; other errors, e.g. a bad load, are logged
					// and also give null.
					return containingAssembly.GetType(namespaceQualifiedTypeName, false);
				} catch(Exception exception) {
					Diagnostics.Print(exception);
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets a "generic type definition"'s type argument (i.e. the type parameter argument) which was instantiated
		/// using <see href="http://msdn.microsoft.com/en-us/library/htd05whh.aspx">MakeGenericType</see>.
		/// </summary>
		/// <param name="genericType">A <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see>
		/// other than a <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.</param>
		/// <returns>A <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see>'s
		/// <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.</returns>
		public static Type GetTypeArgument(Type genericType) {
			if(genericType != null && genericType.IsGenericType && !genericType.IsGenericTypeDefinition) {
				Type[] typeArguments = genericType.GetGenericArguments();
				// Only types with exactly one type argument qualify, e.g. InArgument<string> gives
				// string, while Dictionary<K,V> gives null.
				if(typeArguments != null && typeArguments.Length == 1) {
					return typeArguments[0];
				}
			}
			return null;
		}

		/// <summary>
		/// Determines whether the provided type is a generic type of the specified generic type definition.
		/// </summary>
		/// <param name="genericTypeDefinition">A <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.</param>
		/// <param name="type">A <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see> other than a
		/// <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.</param>
		/// <returns><see langword="true"/> if <paramref name="type"/> is a <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see>
		/// instantiated using the specified <paramref name="genericTypeDefinition"/>.</returns>
		public static bool HasGenericTypeDefinition(Type genericTypeDefinition, Type type) {
			// Open definitions are rejected, so List<> itself is not counted as a List<> instance.
			return type != null && genericTypeDefinition != null
				&& type.IsGenericType && !type.IsGenericTypeDefinition
				&& type.GetGenericTypeDefinition() == genericTypeDefinition;
		}

		/// <summary>
		/// Makes a <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see> using the provided type
		/// argument from the provided <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.
		/// </summary>
		/// <param name="genericTypeDefinition">A <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see>.</param>
		/// <param name="typeArgument">A type argument (i.e. a < typeparamref name=""/> instantiation).</param>
		/// <returns>A <see href="http://msdn.microsoft.com/en-us/library/kcfb85zy.aspx">generic type</see> which was instantiated
		/// from a <see href="http://msdn.microsoft.com/en-us/library/ms172344.aspx">generic type definition</see> using a provided
		/// type <paramref name="typeArgument"/>.</returns>
		public static Type MakeGenericType(Type genericTypeDefinition, Type typeArgument) {
			if(typeArgument != null && genericTypeDefinition != null
				&& genericTypeDefinition.IsGenericType && genericTypeDefinition.IsGenericTypeDefinition) {
				// Only definitions with exactly one type parameter work; others throw
				// ArgumentException.
				return genericTypeDefinition.MakeGenericType(new Type[] { typeArgument });
			}
			return null;
		}

	}

}
