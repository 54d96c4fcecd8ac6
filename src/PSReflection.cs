/*
 * Reflection helpers: call non-public instance or static methods by name, and treat fields and
 * properties alike through PSMemberInfo. PSMemberInfo wraps one of the two and forwards name,
 * type, value access and attribute queries to it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public static class PSReflection {
	/// <summary>
	/// Searches only non-public instance methods, so public ones aren't found, and GetMethod throws
	/// AmbiguousMatchException when the name is overloaded.
	/// </summary>
	public static void CallInstanceMethod(object obj, string methodName, params object[] parameters) {
		MethodInfo m = obj.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);
		m.Invoke(obj, parameters);
	}

	/// <summary>
	/// The result is cast to Tret, so a boxed value type must match Tret exactly.
	/// </summary>
	public static Tret CallInstanceMethod<Tret>(object obj, string methodName, params object[] parameters) {
		MethodInfo m = obj.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);
		return (Tret)m.Invoke(obj, parameters);
	}

	/// <summary>
	/// Searches only non-public static methods of Tstatic; null is passed as the target.
	/// </summary>
	public static void CallStaticMethod<Tstatic>(string methodName, params object[] parameters) {
		MethodInfo m = typeof(Tstatic).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic);
		m.Invoke(null, parameters);
	}

	public static Tret CallStaticMethod<Tstatic, Tret>(string methodName, params object[] parameters) {
		MethodInfo m = typeof(Tstatic).GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic);
		return (Tret)m.Invoke(null, parameters);
	}

	// Returns the field or property
	public static PSMemberInfo GetPSMember(this Type type, string memberName) {
		// Searches every visibility and both instance and static members; FlattenHierarchy adds
		// the public and protected statics of base types.
		return type.GetPSMember(memberName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
	}

	/// <summary>
	/// Looks for a property first and a field second, and returns null when neither matches.
	/// </summary>
	public static PSMemberInfo GetPSMember(this Type type, string memberName, BindingFlags bindingFlags) {
		PropertyInfo pi = type.GetProperty(memberName, bindingFlags);
		if (pi != null) return new PSMemberInfo(pi);
		else {
			FieldInfo fi = type.GetField(memberName, bindingFlags);
			if (fi != null) return new PSMemberInfo(fi);
		}
		return null;
	}

	public static PSMemberInfo[] GetPSMembers(this Type type) {
		return type.GetPSMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
	}

	/// <summary>
	/// Properties come before fields in the result; indexers appear as properties too.
	/// </summary>
	public static PSMemberInfo[] GetPSMembers(this Type type, BindingFlags bindingFlags) {
		List<PSMemberInfo> members = new List<PSMemberInfo>();

		PropertyInfo[] pis = type.GetProperties(bindingFlags);
		foreach (PropertyInfo pi in pis) {
			members.Add(new PSMemberInfo(pi));
		}

		FieldInfo[] fis = type.GetFields(bindingFlags);
		foreach (FieldInfo fi in fis) {
			members.Add(new PSMemberInfo(fi));
		}

		return members.ToArray();
	}
}

/// <summary>
/// Holds exactly one of a field or a property. Every member checks the field first and throws when
/// both are null, which happens only if a constructor got null.
/// </summary>
public class PSMemberInfo {
	private FieldInfo _field;
	private PropertyInfo _property;

	public PSMemberInfo(FieldInfo field) {
		_field = field;
	}

	public PSMemberInfo(PropertyInfo property) {
		_property = property;
	}

	public string Name {
		get {
			if (_field != null) {
				return _field.Name;
			}
			else if (_property != null) {
				return _property.Name;
			}
			else throw new Exception("It cannot be.");
		}
	}

	public Type MemberType {
		get {
			if (_field != null) return _field.FieldType;
			else if (_property != null) return _property.PropertyType;
			else throw new Exception("It cannot be.");
		}
	}

	/// <summary>
	/// Properties are set with a null index array; pass null as obj for static members.
	/// </summary>
	public void SetValue(object obj, object value) {
		if (_field != null) _field.SetValue(obj, value);
		else if (_property != null) _property.SetValue(obj, value, null);
		else throw new Exception("It cannot be.");
	}

	public object GetValue(object obj) {
		if (_field != null) {
			return _field.GetValue(obj);
		}
		else if (_property != null) {
			return _property.GetValue(obj, null);
		}
		else throw new Exception("It cannot be.");
	}

	public object[] GetCustomAttributes(Type attributeType, bool inherit) {
		if (_field != null) return _field.GetCustomAttributes(attributeType, inherit);
		else if (_property != null) return _property.GetCustomAttributes(attributeType, inherit);
		else throw new Exception("It cannot be.");
	}

	public object[] GetCustomAttributes(bool inherit) {
		if (_field != null) return _field.GetCustomAttributes(inherit);
		else if (_property != null) return _property.GetCustomAttributes(inherit);
		else throw new Exception("It cannot be.");
	}
}
