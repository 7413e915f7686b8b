using System.Runtime.InteropServices;

/// <summary>
/// The Windows shell's types; the opaque ones are only reached through pointers.
/// </summary>
internal struct HWND__
{
}

internal struct _ITEMIDLIST
{
}

public struct IShellFolder
{
}

public struct IMalloc
{
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SHFILEINFOA
{
	public void* hIcon;

	public int iIcon;

	public uint dwAttributes;

	public fixed sbyte szDisplayName[260];

	public fixed sbyte szTypeName[80];
}
