/*
 * Per-target record: the target's ID list and its icon bitmap.
 */
using System.Drawing;

namespace mimeVio
{
	internal class CSendToMenuItem
	{
		public unsafe _ITEMIDLIST* m_pidl;

		public Bitmap m_pbmpNormal;
	}
}
