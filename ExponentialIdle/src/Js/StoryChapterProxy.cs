/*
 * Exposes a story chapter to scripts. Only isUnlocked can be written, and only when the proxy was
 * not created read-only; the other setters reject writes.
 */
namespace ExponentialIdle.Js;

public class StoryChapterProxy
{
    private StoryChapter _chapter;
    private bool _isReadOnly;

    internal StoryChapterProxy(StoryChapter chapter, bool isReadOnly)
    {
        _chapter = chapter;
        _isReadOnly = isReadOnly;
    }

    public int id
    {
        get => _chapter.Id;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public bool isUnlocked
    {
        get => _chapter.IsUnlocked;
        set
        {
            AssertNotReadOnly();
            _chapter.IsUnlocked = value;
        }
    }

    public string title
    {
        get => _chapter.Title;
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    public string text
    {
        // The chapter's lines are joined with \n, so a chapter with lines a and b reads as a, a
        // newline, then b.
        get => string.Join("\n", _chapter.Lines);
        set => ExceptionHelper.ThrowErrorPropertyModified();
    }

    private void AssertNotReadOnly()
    {
        if (_isReadOnly)
            ExceptionHelper.Throw($"The story chapter cannot be modified.");
    }
}
