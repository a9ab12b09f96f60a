namespace Evvevia
{
	/// <summary>
	/// What a <see cref="BackupSetListItemNode"/> stands for: a backup set or one backed-up file in it.
	/// </summary>
	public enum BackupSetListItemType
	{
		BackupSet,
		File
	}
}
