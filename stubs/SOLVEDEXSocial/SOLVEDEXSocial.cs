/*
 * Stand-in for SOLVEDEXSocial, the wrapper of a sign-in service: there is no service here, so init
 * logs that the player stays signed out and update has no service callbacks to pass on.
 */
using UnityEngine;

public static class SOLVEDEXSocial
{
    public static void init(MonoBehaviour host)
    {
        Debug.Log("SOLVEDEXSocial: no sign-in service on " + host.name + "; the player stays signed out");
    }

    public static void update() { }
}
