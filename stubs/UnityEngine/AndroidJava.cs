// Stand-in for the Unity engine: the Android Java bridge (AndroidJavaObject, AndroidJavaClass).
// There is no Java VM here: static fields come from a table (the device's API level), and every other
// Java call throws AndroidJavaException, as a failed Java call does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_ClassName;

		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
		}

		internal static AndroidJavaException NoVm(string className, string member)
		{
			return new AndroidJavaException("java call " + className + "." + member + " failed: no Java VM in this host");
		}

		public void Call(string methodName, params object[] args) { throw NoVm(m_ClassName, methodName); }
		public T Call<T>(string methodName, params object[] args) { throw NoVm(m_ClassName, methodName); }
		public T Get<T>(string fieldName) { throw NoVm(m_ClassName, fieldName); }
		public void CallStatic(string methodName, params object[] args) { throw NoVm(m_ClassName, methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { throw NoVm(m_ClassName, methodName); }

		static readonly Dictionary<string, object> s_StaticFields = new Dictionary<string, object>
		{
			{ "android.os.Build$VERSION.SDK_INT", 21 }
		};

		/// <summary>A static field from the table; other fields throw.</summary>
		public T GetStatic<T>(string fieldName)
		{
			object value;
			if (s_StaticFields.TryGetValue(m_ClassName + "." + fieldName, out value) && value is T)
				return (T)value;
			throw NoVm(m_ClassName, fieldName);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
