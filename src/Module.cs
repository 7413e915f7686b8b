using System.Runtime.CompilerServices;
using System.Security;

internal partial class Module
{
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* lstrcpynA(sbyte* lpString1, sbyte* lpString2, int iMaxLength);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, ushort* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetSpecialFolderLocation(HWND__* hwnd, int nFolder, _ITEMIDLIST** ppidl);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SHGetFileInfoA(sbyte* pszPath, uint dwFileAttributes, _SHFILEINFOA* psfi, uint cbFileInfo, uint uFlags);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int UnmanagedCall(void* p1, uint u, void* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetDesktopFolder(IShellFolder** ppshf);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetMalloc(IMalloc** ppMalloc);

	/// <summary>
	/// The desktop folder pointer sits at byte offset 0 and the allocator at offset 4; a failed
	/// call leaves its slot zero rather than whatever was written.
	/// </summary>
	public static unsafe mimeVio.CSendToMenu* ConstructSendToMenu(mimeVio.CSendToMenu* pThis, mimeVio.SendToMenuItem pParent)
	{
		IMalloc** ppMalloc = (IMalloc**)((byte*)pThis + 4);
		if (SHGetMalloc(ppMalloc) < 0)
			*(int*)ppMalloc = 0;
		IShellFolder** ppshf = (IShellFolder**)pThis;
		if (SHGetDesktopFolder(ppshf) < 0)
			*(int*)ppshf = 0;
		g(pThis, pParent);
		return pThis;
	}

	public static unsafe _ITEMIDLIST* GetNextItemId(mimeVio.CSendToMenu* pThis, _ITEMIDLIST* pidl)
	{
		// An item ID starts with its size in bytes as a ushort, so a 20-byte ID at address 100
		// leads to 120. A size of zero ends the list and returns the same pointer.
		return (_ITEMIDLIST*)((byte*)pidl + *(ushort*)pidl);
	}

	public static unsafe void* DestroySendToMenu(mimeVio.CSendToMenu* pThis, uint flags)
	{
		b(pThis);
		// Bit 1 of flags also frees the object's memory; otherwise only teardown runs.
		if ((flags & 1u) != 0u)
			delete((void*)pThis);
		return (void*)pThis;
	}
}
