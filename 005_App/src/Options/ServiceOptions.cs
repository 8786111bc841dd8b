/*
 * Declares service option bit flags that callers combine with bitwise OR.
 */
using System;

namespace Options
{
	[Flags]
	public enum ServiceOptions
	{
		None = 0,
		Enabled = 1,
		Secure = 2,
		/// <summary>
		/// Equals Enabled | Secure, since 1 | 2 = 3.
		/// </summary>
		Full = 3,
	}
}
