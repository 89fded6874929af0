/*
 * Thin bridge to a Java helper class on Android that reports disk totals, free space and a save
 * directory. Each public call goes through one generic JNI wrapper. It creates the Java class
 * handle on first use, runs the static method and logs any Java or managed exception, returning
 * the type default on failure.
 */
using UnityEngine;

public class VFSTools {

    private static AndroidJavaClass class_ = null;
    private static long freespace = 1000;

    public static long totalDiskSpace(bool external = false)
    {
        return callAndroidFunction<long>("totalDiskSpace", new object[] { external });
    }

    public static long freeDiskSpace(bool external = false)
    {
        // A failed call returns 0. VFS.OpenFile compares this against ReservedSpaceMB, so a
        // failure reads as a full disk there.
        return callAndroidFunction<long>("freeDiskSpace", new object[] { external });
    }

    public static string getSaveDir(bool external = false)
    {
        using (AndroidJavaClass actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        // The current Unity activity is passed as the first argument, so the Java side receives it
        // along with the external flag.
        using (AndroidJavaObject activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            return callAndroidFunction<string>("getSaveDir", new object[] { activity, external });
        }
    }

    private static void initAndroid()
    {
        // The Java class handle is created once and reused by every later call through class_.
        class_ = new AndroidJavaClass("com.rentalia.VFSTools.VFSTools");
    }

    private static void callAndroidVoidFunction(string function, object[] args)
    {
        if (class_ == null)
        {
            initAndroid();
        }

        if (class_ == null)
        {
            return;
        }

        Debug.Log("callAndroidVoidFunction:" + function);

        try
        {
            class_.CallStatic(function,  args );

            // CallStatic does not throw for every Java-side failure. Checking for a pending JNI
            // exception right after the call catches those and prints them.
            System.IntPtr tossIt = AndroidJNI.ExceptionOccurred();
            if ( tossIt != System.IntPtr.Zero )
            { 
                Debug.LogError("EXCEPTION");
                AndroidJNI.ExceptionDescribe();    
            }     

        }
        catch(System.Exception e)
        {
            Debug.LogError(e.ToString());
        }
    }

    private static T callAndroidFunction<T>(string function, object[] args)
    {
        if (class_ == null)
        {
            initAndroid();
        }
        
        T retVal = default(T);
        
        if (class_ == null)
        {
            // If the class handle could not be created, the type default is returned: 0 for the
            // disk sizes, null for the directory.
            return retVal;
        }

        try
        {
            retVal = class_.CallStatic<T>(function,  args);

            System.IntPtr tossIt = AndroidJNI.ExceptionOccurred();
            if ( tossIt != System.IntPtr.Zero )
            { 
                Debug.LogError("EXCEPTION");
                AndroidJNI.ExceptionDescribe();    
            }     

        }
        catch(System.Exception e)
        {
            Debug.LogError(e.ToString());
        }

        return retVal;

    }

}
