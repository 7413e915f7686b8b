using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module
{
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* lstrcpynA(sbyte* lpString1, sbyte* lpString2, int iMaxLength);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, ushort* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, sbyte* lpDefaultChar, int* lpUsedDefaultChar);

	[DllImport("shell32.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetSpecialFolderLocation(HWND__* hwnd, int nFolder, _ITEMIDLIST** ppidl);

	[DllImport("shell32.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SHGetFileInfoA(sbyte* pszPath, uint dwFileAttributes, _SHFILEINFOA* psfi, uint cbFileInfo, uint uFlags);

	[DllImport("msvcrt.dll", EntryPoint = "free")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p);

	[DllImport("msvcrt.dll", EntryPoint = "malloc")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int UnmanagedCall(void* p1, uint u, void* p2);

	[DllImport("shell32.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetDesktopFolder(IShellFolder** ppshf);

	[DllImport("shell32.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SHGetMalloc(IMalloc** ppMalloc);

	/// <summary>
	/// The desktop folder pointer sits at byte offset 0 and the allocator at sizeof(void*); a failed
	/// call leaves its slot zero rather than whatever was written.
	/// </summary>
	public static unsafe mimeVio.CSendToMenu* ConstructSendToMenu(mimeVio.CSendToMenu* pThis, mimeVio.SendToMenuItem pParent)
	{
		IMalloc** ppMalloc = (IMalloc**)((byte*)pThis + sizeof(void*));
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

	/// <summary>
	/// Entry slot of a COM object's method table: IUnknown::Release is 2, IMalloc::Free 5.
	/// </summary>
	public static unsafe void* Method(void* pObject, int slot)
	{
		return (*(void***)pObject)[slot];
	}

	public static unsafe void b(mimeVio.CSendToMenu* pThis)
	{
		// Releases the desktop folder, the allocator and the Send To folder, each that was had.
		void** ppObjects = (void**)pThis;
		for (int i = 0; i < 3; i++)
		{
			if (ppObjects[i] != null)
				((delegate* unmanaged[Stdcall]<void*, uint>)Method(ppObjects[i], 2))(ppObjects[i]);
		}
	}

	public static unsafe void g(mimeVio.CSendToMenu* pThis, mimeVio.SendToMenuItem pParent)
	{
		pThis->m_psfSendTo = null;
	}

	public static unsafe void m(mimeVio.CSendToMenu* pThis, ushort* pszFile, _ITEMIDLIST* pidl)
	{
	}
}
