using System;

namespace ExponentialIdle.Js;

public class AchievementProxy
{
    private Achievement _achievement;
    private bool _isReadOnly;

    internal AchievementProxy(Achievement achievement, bool isReadOnly)
    {
        _achievement = achievement;
        _isReadOnly = isReadOnly;
    }

    public int id
    {
        get => _achievement.Id;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string name
    {
        get => _achievement.Name;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string description
    {
        get => _achievement.Description;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string hint
    {
        get => _achievement.Hint;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isSecret
    {
        get => _achievement.IsSecret;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    /// <summary>
    /// This is the only writable property, and writing it throws when the proxy was created
    /// read-only. Unlocking dates the achievement as its own unlock does.
    /// </summary>
    public bool isUnlocked
    {
        get => _achievement.IsUnlocked;
        set
        {
            AssertNotReadOnly();
            if (value && !_achievement.IsUnlocked)
                _achievement.DateUnlocked = DateTime.UtcNow;
            _achievement.IsUnlocked = value;
        }
    }

    /// <summary>
    /// From 0 to 1; 0 for an achievement that shows no progress.
    /// </summary>
    public double progress
    {
        get => _achievement.GetProgress?.Invoke() ?? 0d;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    private void AssertNotReadOnly()
    {
        if (_isReadOnly)
            ExceptionHelper.Throw($"The achievement cannot be modified.");
    }
}
