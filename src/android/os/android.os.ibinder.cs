/*
 * Wraps Android's binder transaction API. IBinder forwards transact to a remote binder object, and
 * Parcel wraps the Java parcel that carries arguments and replies. Binder is a C# proxy for the
 * IBinder interface, backed by a Java Binder token. Incoming transactions with codes in the user
 * range go to the virtual onTransact for subclasses to override; other codes, and the base
 * onTransact, pass to the token's own transact.
 */
using UnityEngine;

namespace android.os
{
    public class IBinder
    {
        public const int FIRST_CALL_TRANSACTION = 0x00000001;
        public const int LAST_CALL_TRANSACTION  = 0x00ffffff;
        /// <summary>
        /// Packs the four characters into one int, one byte each from high to low, matching
        /// Android's INTERFACE_TRANSACTION code.
        /// </summary>
        public const int INTERFACE_TRANSACTION  = ('_'<<24)|('N'<<16)|('T'<<8)|'F';
        /// <summary>
        /// Shares the value 1 with FIRST_CALL_TRANSACTION but belongs in the flags argument, not
        /// the code.
        /// </summary>
        public const int FLAG_ONEWAY            = 0x00000001;

        public AndroidJavaObject jo;

        public IBinder(AndroidJavaObject obj) { this.jo = obj; }

        //Method
        public bool transact(int code, Parcel data, Parcel reply, int flags)
        {
            // Each Parcel is unwrapped to its Java object; data must be filled and reply obtained
            // before the call.
            return this.jo.Call<bool>("transact", code, data.jo, reply.jo, flags);
        }
    }

    public class Binder : AndroidJavaProxy
    {
        public AndroidJavaObject token;

        public Binder() : base("android.os.IBinder")
        {
            token = new AndroidJavaObject("android.os.Binder");
        }


        //Method
        int hashCode()
        {
            return this.token.Call<int>("hashCode");
        }

        bool transact(int code, AndroidJavaObject _data, AndroidJavaObject _reply, int flags)
        {

            //如果用户提交了一个自定义的命令字，则由onTransact来处理;否则交给父类的transact处理
            if (code >= IBinder.FIRST_CALL_TRANSACTION && code <= IBinder.LAST_CALL_TRANSACTION)
            {
                // e.g. code 1 or 0x00ffffff reaches onTransact; INTERFACE_TRANSACTION lies above
                // the range and goes to the token.
                return onTransact(code, new Parcel(_data), new Parcel(_reply), flags);
            }
            else
            {
                return this.token.Call<bool>("transact", code, _data, _reply, flags);
            }
        }

        protected virtual bool onTransact(int code, Parcel data, Parcel reply, int flags)
        {
            return this.token.Call<bool>("transact", code, data.jo, reply.jo, flags);
        }
    }

    public class Parcel
    {
        public static AndroidJavaClass clazz;
        public AndroidJavaObject jo;

        public Parcel(AndroidJavaObject obj) { this.jo = obj; }

        ////Method
        public static Parcel obtain()
        {
            // The Java class wrapper is created once and shared by all obtain calls.
            if (Parcel.clazz == null)
                Parcel.clazz = new AndroidJavaClass("android.os.Parcel");
            // Android pools parcels, so each obtained parcel should be handed to recycle when
            // done.
            return new Parcel(Parcel.clazz.CallStatic<AndroidJavaObject>("obtain"));
        }

        public void recycle()
        {
            this.jo.Call("recycle");
        }

        public void writeInterfaceToken(string interfaceName)
        {
            this.jo.Call("writeInterfaceToken", interfaceName);
        }

        public void writeInt(int val)
        {
            this.jo.Call("writeInt", val);
        }

        public void writeLong(long val)
        {
            this.jo.Call("writeLong", val);
        }

        public void writeString(string val)
        {
            this.jo.Call("writeString", val);
        }

        public void writeStrongBinder(AndroidJavaObject val)
        {
            this.jo.Call("writeStrongBinder", val);
        }

        public void writeStrongBinder(Binder val)
        {
            // Passes the proxy itself, which Unity's bridge presents to Java as an object
            // implementing IBinder.
            this.jo.Call("writeStrongBinder", val);
        }

        /// <summary>
        /// Throws if the reply carries an exception written by the remote side; call it before
        /// reading results.
        /// </summary>
        public void readException()
        {
            this.jo.Call("readException");
        }

        public int readInt()
        {
            return this.jo.Call<int>("readInt");
        }

        public string readString()
        {
            return this.jo.Call<string>("readString");
        }

        /// <summary>
        /// Throws unless the next token in the parcel equals interfaceName; the receiving
        /// counterpart of writeInterfaceToken.
        /// </summary>
        public void enforceInterface(string interfaceName)
        {
            this.jo.Call("enforceInterface", interfaceName);
        }
    }
}
