// Stand-in for AgVisa32 (the VISA library wrapper, global namespace): there is no instrument here, so the default
// resource manager opens but no instrument address is found, and calls on any other session fail.
using System;
using System.Collections.Generic;

/// <summary>VISA calls and status codes.</summary>
public static class AgVisa32
{
    #region VISA constants
    /// <summary>Success.</summary>
    public const int VI_SUCCESS = 0;
    /// <summary>Success: the read filled the buffer.</summary>
    public const int VI_SUCCESS_MAX_CNT = 0x3FFF0006;
    /// <summary>Time-out.</summary>
    public const int VI_ERROR_TMO = unchecked((int)0xBFFF0015);
    /// <summary>The resource is not present.</summary>
    public const int VI_ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011);
    /// <summary>The session is not valid.</summary>
    public const int VI_ERROR_INV_OBJECT = unchecked((int)0xBFFF000E);
    /// <summary>Time-out attribute (ms).</summary>
    public const int VI_ATTR_TMO_VALUE = 0x3FFF001A;
    #endregion

    static readonly HashSet<int> mResourceManagers = new HashSet<int>();
    static int mNextSession = 0x1000;

    /// <summary>Opens the default resource manager.</summary>
    public static int viOpenDefaultRM(out int sesn)
    {
        lock (mResourceManagers)
        {
            sesn = mNextSession++;
            mResourceManagers.Add(sesn);
        }
        return VI_SUCCESS;
    }

    /// <summary>Opens an instrument: none is present, so the address is not found.</summary>
    public static int viOpen(int sesn, string rsrcName, int accessMode, int openTimeout, out int vi)
    {
        vi = 0;
        lock (mResourceManagers) return mResourceManagers.Contains(sesn) ? VI_ERROR_RSRC_NFOUND : VI_ERROR_INV_OBJECT;
    }

    /// <summary>Closes a resource manager session.</summary>
    public static int viClose(int vi)
    {
        lock (mResourceManagers) return mResourceManagers.Remove(vi) ? VI_SUCCESS : VI_ERROR_INV_OBJECT;
    }

    /// <summary>Writes to an instrument session (none can be open).</summary>
    public static int viWrite(int vi, byte[] buffer, int count, out int retCount)
    {
        retCount = 0;
        return VI_ERROR_INV_OBJECT;
    }

    /// <summary>Reads from an instrument session (none can be open).</summary>
    public static int viRead(int vi, byte[] buffer, int count, out int retCount)
    {
        retCount = 0;
        return VI_ERROR_INV_OBJECT;
    }

    /// <summary>Reads a string from an instrument session (none can be open).</summary>
    public static int viRead(int vi, out string buffer, int count)
    {
        buffer = "";
        return VI_ERROR_INV_OBJECT;
    }

    /// <summary>Sets an attribute of an instrument session (none can be open).</summary>
    public static int viSetAttribute(int vi, int attrName, int attrValue) { return VI_ERROR_INV_OBJECT; }

    /// <summary>Reads an attribute of an instrument session (none can be open).</summary>
    public static int viGetAttribute(int vi, int attrName, out int attrValue)
    {
        attrValue = 0;
        return VI_ERROR_INV_OBJECT;
    }
}
