/*
 * Holds an import entry's source file handle and its array of entity collections through get and
 * set pairs, with GetFile exposing the source.
 */
using MelnoTec.ERP.Util;

internal sealed class ResXImportState : EntryBase, IFileEntry
{
	private FileHandle source;
	private ResXImportEntityCollection[] entityCollections;
	public ResXImportState()
	{
	}
	public FileHandle GetFile()
	{
		return source;
	}
	public void SetSource(FileHandle value)
	{
		source = value;
	}
	public ResXImportEntityCollection[] GetEntityCollections()
	{
		return entityCollections;
	}
	public void SetEntityCollections(ResXImportEntityCollection[] value)
	{
		entityCollections = value;
	}
}
