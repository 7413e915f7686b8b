/*
 * Builds the native side of a Send To menu: it lists the shell's Send To folder and later sends a
 * file to one of its targets by simulating a drop. ConstructSendToMenu fills a CSendToMenu block
 * with the desktop folder and the shell allocator, then FillSendToMenu binds the Send To folder
 * into the same block and reports each target back to SendToMenuItem through AddItem. SendFile
 * uses that block and a target's ID list. COM methods are called through method-table slots read
 * by Method, and DestroySendToMenu releases the three interface pointers.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using unsafe GetUIObjectOf = delegate* unmanaged[Stdcall]<IShellFolder*, HWND__*, uint, _ITEMIDLIST**, System.Guid*, uint*, void**, int>;
using unsafe DropTargetMethod = delegate* unmanaged[Stdcall]<void*, void*, uint, long, uint*, int>;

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
		// The allocator is set up before FillSendToMenu runs, because that method frees the
		// folder's ID list through it.
		IMalloc** ppMalloc = (IMalloc**)((byte*)pThis + sizeof(void*));
		if (SHGetMalloc(ppMalloc) < 0)
			*(int*)ppMalloc = 0;
		// The desktop folder is needed before filling, since the Send To folder is bound through
		// it and SendFile parses paths with it.
		IShellFolder** ppshf = (IShellFolder**)pThis;
		if (SHGetDesktopFolder(ppshf) < 0)
			*(int*)ppshf = 0;
		FillSendToMenu(pThis, pParent);
		return pThis;
	}

	public static unsafe _ITEMIDLIST* GetNextItemId(mimeVio.CSendToMenu* pThis, _ITEMIDLIST* pidl)
	{
		// Each entry of an ID list starts with a 16-bit byte count that includes those two bytes,
		// and a zero count ends the list; an entry of 20 bytes at offset 0 leads to offset 20.
		return (_ITEMIDLIST*)((byte*)pidl + *(ushort*)pidl);
	}

	public static unsafe void* DestroySendToMenu(mimeVio.CSendToMenu* pThis, uint flags)
	{
		ReleaseShellObjects(pThis);
		// Flag bit 1 frees the block with the C runtime free, matching the malloc in
		// SendToMenuItem's constructor.
		if ((flags & 1u) != 0u)
			delete(pThis);
		return pThis;
	}

	/// <summary>
	/// Entry slot of a COM object's method table.
	/// </summary>
	public static unsafe void* Method(void* pObject, int slot)
	{
		// A COM object's first pointer-sized field points to its method table; slot 2 of every
		// interface is Release, and slot 5 of IMalloc is Free.
		return (*(void***)pObject)[slot];
	}

	public static unsafe void Release(void* pObject)
	{
		if (pObject != null)
			((delegate* unmanaged[Stdcall]<void*, uint>)Method(pObject, 2))(pObject);
	}

	public static unsafe void Free(mimeVio.CSendToMenu* pThis, void* pv)
	{
		((delegate* unmanaged[Stdcall]<IMalloc*, void*, void>)Method(pThis->m_pMalloc, 5))(pThis->m_pMalloc, pv);
	}

	public static unsafe void ReleaseShellObjects(mimeVio.CSendToMenu* pThis)
	{
		Release(pThis->m_psfDesktop);
		Release(pThis->m_pMalloc);
		Release(pThis->m_psfSendTo);
	}

	public static unsafe void FillSendToMenu(mimeVio.CSendToMenu* pThis, mimeVio.SendToMenuItem pParent)
	{
		// Adds each target of the Send To folder (CSIDL_SENDTO, 9) with its name and small icon;
		// where a call fails the menu stays empty.
		pThis->m_psfSendTo = null;
		_ITEMIDLIST* pidlFolder;
		if (SHGetSpecialFolderLocation(null, 9, &pidlFolder) < 0)
			return;
		Guid iidShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
		IShellFolder* psfDesktop = pThis->m_psfDesktop;
		void* pEnum;
		// Slot 5 binds the folder into m_psfSendTo; slot 4 enumerates folders and non-folders
		// (0x60), and only an exact zero result enters the loop.
		if (((delegate* unmanaged[Stdcall]<IShellFolder*, _ITEMIDLIST*, void*, Guid*, IShellFolder**, int>)Method(psfDesktop, 5))(psfDesktop, pidlFolder, null, &iidShellFolder, &pThis->m_psfSendTo) >= 0
			&& ((delegate* unmanaged[Stdcall]<IShellFolder*, HWND__*, uint, void**, int>)Method(pThis->m_psfSendTo, 4))(pThis->m_psfSendTo, null, 0x60, &pEnum) == 0)
		{
			// The walk stops at the zero terminator, so cbFolder excludes it; entries of 20 and 14
			// bytes give 34.
			_ITEMIDLIST* pidlEnd = pidlFolder;
			while (*(ushort*)pidlEnd != 0)
				pidlEnd = GetNextItemId(pThis, pidlEnd);
			uint cbFolder = (uint)((byte*)pidlEnd - (byte*)pidlFolder);
			_ITEMIDLIST* pidl;
			// Next is asked for one ID at a time; each ID list it returns is relative to the Send
			// To folder and is kept by AddItem.
			while (((delegate* unmanaged[Stdcall]<void*, uint, _ITEMIDLIST**, uint*, int>)Method(pEnum, 3))(pEnum, 1, &pidl, null) == 0)
			{
				// The target's full ID list: the folder's IDs, then its own, then a zero size.
				uint cbItem = *(ushort*)pidl;
				// With cbFolder 34 and an 18-byte item, 54 bytes are allocated: 34 from the
				// folder, 18 from the item and a 2-byte zero terminator.
				byte* pidlFull = (byte*)@new(cbFolder + cbItem + 2);
				Buffer.MemoryCopy(pidlFolder, pidlFull, cbFolder, cbFolder);
				Buffer.MemoryCopy(pidl, pidlFull + cbFolder, cbItem, cbItem);
				*(ushort*)(pidlFull + cbFolder + cbItem) = 0;
				_SHFILEINFOA info;
				// Flag 0x309 includes SHGFI_PIDL, so the first argument is read as this ID list
				// rather than as a path; a zero return adds no entry.
				if (SHGetFileInfoA((sbyte*)pidlFull, 0, &info, (uint)sizeof(_SHFILEINFOA), 0x309) != 0)
					pParent.AddItem(new string(info.szDisplayName), Bitmap.FromHicon((IntPtr)info.hIcon), pidl);
				delete(pidlFull);
			}
			Release(pEnum);
		}
		Free(pThis, pidlFolder);
	}

	public static unsafe void SendFile(mimeVio.CSendToMenu* pThis, ushort* pszFile, _ITEMIDLIST* pidl)
	{
		// Drops the file onto the target as the shell does when a file is dragged onto it.
		if (pszFile == null)
			return;
		IShellFolder* psfDesktop = pThis->m_psfDesktop;
		_ITEMIDLIST* pidlFile = null;
		void* pDataObject = null;
		void* pDropTarget = null;
		Guid iidDataObject = new Guid("0000010E-0000-0000-C000-000000000046");
		Guid iidDropTarget = new Guid("00000122-0000-0000-C000-000000000046");
		uint eaten, effect = 1;
		// Each step runs only if the one before it succeeded: ParseDisplayName (slot 3) turns the
		// path into an ID list, GetUIObjectOf (slot 10) yields the file's IDataObject and the
		// target's IDropTarget, and Drop (slot 6) follows only a successful DragEnter (slot 3),
		// with key state 1 (left button), point zero and effect 1 (copy).
		if (((delegate* unmanaged[Stdcall]<IShellFolder*, HWND__*, void*, ushort*, uint*, _ITEMIDLIST**, uint*, int>)Method(psfDesktop, 3))(psfDesktop, null, null, pszFile, &eaten, &pidlFile, null) >= 0
			&& ((GetUIObjectOf)Method(psfDesktop, 10))(psfDesktop, null, 1, &pidlFile, &iidDataObject, null, &pDataObject) >= 0
			&& ((GetUIObjectOf)Method(pThis->m_psfSendTo, 10))(pThis->m_psfSendTo, null, 1, &pidl, &iidDropTarget, null, &pDropTarget) >= 0
			&& ((DropTargetMethod)Method(pDropTarget, 3))(pDropTarget, pDataObject, 1, 0, &effect) >= 0)
			((DropTargetMethod)Method(pDropTarget, 6))(pDropTarget, pDataObject, 1, 0, &effect);
		// Cleanup runs whichever step failed; the null starting values let Release skip objects
		// that were never created.
		Release(pDropTarget);
		Release(pDataObject);
		if (pidlFile != null)
			Free(pThis, pidlFile);
	}
}
