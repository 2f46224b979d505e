/*
 * Implements Android's ServiceConnection interface in C# through a Java proxy, so C# code can bind
 * to a service and learn of connection changes through events. One Bind overload first checks that
 * a service in the given package answers the intent; the other binds a caller-built intent with
 * caller flags. A bound flag lets Unbind skip the Java call when nothing is bound.
 */
using UnityEngine;

namespace android.content
{
    public class ServiceConnection : AndroidJavaProxy
    {
        private bool bound = false;

        public ServiceConnection() : base("android.content.ServiceConnection") { }

        void onServiceDisconnected(AndroidJavaObject name)
        {
            if (onDisconnected != null)
                onDisconnected();
        }

        /// <summary>
        /// Called by Android once connected; the raw binder is wrapped so subscribers can transact
        /// on it.
        /// </summary>
        void onServiceConnected(AndroidJavaObject name, AndroidJavaObject binder)
        {
            if (onConnected != null)
                onConnected(new android.os.IBinder(binder));
        }

        /* debugging hack for checking that this handler is used for only one intent.
         * this is needed because AndroidJavaProxy lacks getters/setters for `javaInterface`... */
        // <-----
        private static bool thatWasMe = false;
        string toString()
        {
            return ToString();
        }

        /// <summary>
        /// Sets the flag that equals reads, then returns the C# hash.
        /// </summary>
        int hashCode()
        {
            ServiceConnection.thatWasMe = true;
            return GetHashCode();
        }

        /// <summary>
        /// Asks the other Java object for its hashCode; only if that object is this proxy does the
        /// call land in hashCode above and set thatWasMe, so the result is true only for this same
        /// proxy.
        /// </summary>
        bool equals(AndroidJavaObject o)
        {
            ServiceConnection.thatWasMe = false;
            o.Call<int>("hashCode");
            return ServiceConnection.thatWasMe;
        }
        // -----<

        public event System.Action onDisconnected;
        public event System.Action<android.os.IBinder> onConnected;

        /// <summary>
        /// Android's Context.BIND_AUTO_CREATE value: the service is created if needed while the
        /// binding exists.
        /// </summary>
        const int BIND_AUTO_CREATE = 1;

        public bool Bind(AndroidJavaObject activity, string intentName, string intentPackageName)
        {
            var intent = new AndroidJavaObject("android.content.Intent", intentName);
            intent.Call<AndroidJavaObject>("setPackage", intentPackageName);
            // queryIntentServices with flags 0 lists matching services; an empty list returns
            // false before bindService is ever called.
            var servicesList = activity.Call<AndroidJavaObject>("getPackageManager").Call<AndroidJavaObject>("queryIntentServices", intent, 0);
            if (servicesList.Call<bool>("isEmpty"))
            {
                intent.Dispose();
                return false;
            }
            // bindService reports whether binding started; onServiceConnected arrives later
            // through the proxy.
            this.bound = activity.Call<bool>("bindService", intent, this, BIND_AUTO_CREATE);
            intent.Dispose();

            return this.bound;
        }

        public bool Bind(AndroidJavaObject activity, AndroidJavaObject serviceIntent, int flags)
        {
            this.bound = activity.Call<bool>("bindService", serviceIntent, this, flags);
            return this.bound;
        }

        public void Unbind(AndroidJavaObject activity)
        {
            if (!this.bound) return;

            activity.Call("unbindService", this);
            this.bound = false;
        }
    }
}
