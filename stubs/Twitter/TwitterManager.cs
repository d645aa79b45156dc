// Stand-in for the Twitter plugin's TwitterManager: logs each call; nobody is signed in, so linking fails and its callback never runs, unless a test sets isLoggedIn.
using System;
using UnityEngine;

public static class TwitterManager
{
    public static bool isLoggedIn = false;

    // Signs in and links the account; the callback runs once linked.
    public static void Link(Action callback)
    {
        Debug.Log("TwitterManager.Link" + (isLoggedIn ? "" : ": not logged in"));
        if (isLoggedIn && callback != null) callback();
    }
}
