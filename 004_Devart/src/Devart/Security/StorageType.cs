/*
 * Lists internal storage kinds: file, Windows storage, resource, binary, memory or none.
 */
using System;
namespace Devart.Security
{
    internal enum StorageType
    {
        File,
        WinStorage,
        Resource,
        Binary,
        Memory,
        None
    }
}
