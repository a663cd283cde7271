/*
 * Declares a protected static GetVersionInfo whose body is empty, so calling it does nothing.
 */
using UnityEngine;

public class BundleVersionBindings
{
    protected static void GetVersionInfo()
    {
   
    }
}
