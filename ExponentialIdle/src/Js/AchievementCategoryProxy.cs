/*
 * Exposes an achievement category to scripts: id and name read through to the wrapped category,
 * and writing either goes to ExceptionHelper.ThrowErrorPropertyModified.
 */
namespace ExponentialIdle.Js;

public class AchievementCategoryProxy
{
    internal AchievementCategory Category { get; private set; }

    internal AchievementCategoryProxy(AchievementCategory category)
    {
        Category = category;
    }

    public int id
    {
        get => Category.Id;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string name
    {
        get => Category.Name;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }
}
