// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy, AndroidJavaRunnable): a device with an activity, its folders and an SDK level, and intents whose setters answer the intent; every other Java class or call answers its type's default and does nothing.
using System;
using System.IO;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		// the SDK level that android.os.Build$VERSION.SDK_INT answers
		const int SdkInt = 30;

		internal string className;
		// the folder a java.io.File object stands for, null for other objects
		string filePath;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			object answer = null;
			if (className == "com.unity3d.player.UnityPlayerActivity")
			{
				if (methodName == "getFilesDir")
					answer = Folder("files");
				else if (methodName == "getCacheDir")
					answer = Folder("cache");
				else if (methodName == "getExternalCacheDir")
					answer = Folder("external-cache");
			}
			else if (filePath != null && (methodName == "getAbsolutePath" || methodName == "getPath"))
				answer = filePath;
			else if (className == "android.content.Intent" && (methodName == "addFlags" || methodName == "setType" || methodName == "putExtra"))
				answer = this;
			if (answer is ReturnType)
				return (ReturnType)answer;
			return default(ReturnType);
		}

		public void CallStatic(string methodName, params object[] args)
		{
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			object answer = null;
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
				answer = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
			else if (className == "android.os.Build$VERSION" && fieldName == "SDK_INT")
				answer = SdkInt;
			if (answer is FieldType)
				return (FieldType)answer;
			return default(FieldType);
		}

		/// <summary>
		/// The Java reference; no object of this stand-in has one.
		/// </summary>
		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}

		public void Dispose()
		{
		}

		// a java.io.File for a folder under the data root, made on demand
		static AndroidJavaObject Folder(string name)
		{
			string path = Path.Combine(Application.dataRoot, name);
			Directory.CreateDirectory(path);
			AndroidJavaObject file = new AndroidJavaObject("java.io.File");
			file.filePath = path;
			return file;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public class AndroidJavaProxy
	{
		public readonly AndroidJavaClass javaInterface;

		public AndroidJavaProxy(string javaInterface)
		{
			this.javaInterface = new AndroidJavaClass(javaInterface);
		}
	}
}
