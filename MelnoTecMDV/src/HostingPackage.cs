/*
 * Plain settable property bag that describes a hosting package: name, storage, user count and a
 * price kept as text.
 */
namespace TorroNix;
internal class HostingPackage
{
	public string Name { get; set; }

	public string Storage { get; set; }

	public int Num_User { get; set; }

	public string Price { get; set; }
}
