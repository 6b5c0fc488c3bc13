namespace BrisaNex.Repository
{
	/// <summary>
	/// Шаблон Object Repository: объекты, хранящиеся под ключами
	/// </summary>
	public interface IObjectRepository<T>
	{
		TResult GetItem<TResult>(string key) where TResult : class;
	}
}
