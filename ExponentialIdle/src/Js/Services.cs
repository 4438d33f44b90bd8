/*
 * Holds the context, story and achievements that a script session uses, plus delegates through
 * which script actions reach the app. Buy, Refund and ResetTheory forward to those delegates and
 * do nothing when one is unset. ResetTheory reports whether a handler ran.
 */
using System;

namespace ExponentialIdle.Js;

public class Services
{
    public static Services Instance
    {
        get;
        private set;
    }
    
    public Context Context
    {
        get;
        private set;
    }
    
    public Story Story
    {
        get;
        set;
    }

    public Achievements Achievements
    {
        get;
        set;
    }

    public Action<Buyable, int> BuyRequested
    {
        get;
        set;
    }

    public Action<Buyable, int> RefundRequested
    {
        get;
        set;
    }

    public Action<Theory> ResetTheoryRequested
    {
        get;
        set;
    }

    public Func<int, int> GetMinigameReward
    {
        get;
        set;
    }

    public Action<int> AddMinigameReward
    {
        get;
        set;
    }

    public GameProxy GameProxy
    {
        get;
        set;
    }

    public ImageSourceProxy ImageSourceProxy
    {
        get;
        set;
    }

    public Services(Context context, Story story, Achievements achievements)
    {
        // Each construction replaces the static Instance, so it refers to the most recently
        // created Services.
        Instance = this;
        Context = context;
        Story = story;
        Achievements = achievements;
    }

    public void Unsubscribe()
    {
        // GameProxy must be assigned before this is called.
        GameProxy.Unsubscribe();
    }

    public void Buy(Buyable buyable, int amount)
    {
        BuyRequested?.Invoke(buyable, amount);
    }

    public void Refund(Buyable buyable, int amount)
    {
        RefundRequested?.Invoke(buyable, amount);
    }

    public bool ResetTheory(Theory theory)
    {
        if (ResetTheoryRequested == null)
            return false;

        ResetTheoryRequested.Invoke(theory);
        return true;
    }
}
