/// <summary>
/// Name and count pair that BagUI builds from the bag and displays.
/// </summary>
public class Item
{
	public string Name { get; set; }
	public int Quantity { get; set; }
}
