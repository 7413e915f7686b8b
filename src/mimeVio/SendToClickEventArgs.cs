/*
 * Carries the file name a Click handler sets; null sends nothing.
 */
using System;

namespace mimeVio
{
	public class SendToClickEventArgs : EventArgs
	{
		protected string m_strFileName;

		public string FileName
		{
			get
			{
				return m_strFileName;
			}
			set
			{
				m_strFileName = value;
			}
		}
	}
}
