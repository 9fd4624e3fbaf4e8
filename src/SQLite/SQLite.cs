/*
 * Enums for table change notifications, database open flags and table creation flags. The two flag
 * enums are bit masks combined with |: AllImplicit is ImplicitPK | ImplicitIndex, and AutoIncPK is
 * a separate bit that AllImplicit does not include.
 */
#pragma warning disable 1591

using System;
using System.Linq.Expressions;

namespace SQLite
{
	public enum NotifyTableChangedAction
	{
		Insert,
		Update,
		Delete
	}

	[Flags]
	public enum SQLiteOpenFlags
	{
		ReadOnly = 1, ReadWrite = 2, Create = 4,
		NoMutex = 0x8000, FullMutex = 0x10000,
		SharedCache = 0x00020000,
		PrivateCache = 0x00040000,

		ProtectionComplete = 0x00100000,
		ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
		ProtectionNone = 0x00400000,
	}

	[Flags]
	public enum CreateFlags
	{
		None = 0,
		ImplicitPK = 1,
		ImplicitIndex = 2,
		AllImplicit = 3,

		AutoIncPK = 4
	}
}
#pragma warning restore 1591
