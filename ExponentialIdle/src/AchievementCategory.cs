namespace ExponentialIdle
{
	/// <summary>
	/// Groups achievements in the list. Id -1 is the placeholder of custom achievements made
	/// without a category.
	/// </summary>
	public class AchievementCategory
	{
		public int Id { get; private set; }
		public string Name { get; private set; }

		public AchievementCategory(int id, string name)
		{
			Id = id;
			Name = name;
		}
	}
}
