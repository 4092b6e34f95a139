namespace ViewProp
{
	/// <summary>
	/// Pairs a spot with the number of times it has been counted.
	/// </summary>
	public class SpotCount
	{
		public int Count { get; set; }
		public Spot Spot { get; set; }

		public SpotCount(Spot spot)
		{
			this.Spot = spot;
			this.Count = 1;
		}

		public void Increment()
		{
			this.Count++;
		}
	}
}
