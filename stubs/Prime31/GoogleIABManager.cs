// Stands in for Prime31's GoogleIABManager: billing is never reported supported.
using System;

public class GoogleIABManager
{
    public static event Action billingSupportedEvent;
}
