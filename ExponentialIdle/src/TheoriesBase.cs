/*
 * Tracks the active theory, raising changing/changed callbacks around each switch and
 * publishing/published callbacks around a publication. It also computes the product of (1 + tau)
 * across theories. The inactive part of that product is cached in _partialTau and cleared on
 * start, stop, reset or InvalidateTau. The active theory's factor is recomputed on every
 * ComposeAllTau call because its tau changes while it runs.
 */
using System;

namespace ExponentialIdle
{
   public abstract class TheoriesBase
   {
      public Theory ActiveTheory { get; private set; }
      public Action ActiveTheoryChanging;
      public Action ActiveTheoryChanged;
      public Action ActiveTheoryPublishing;
      public Action ActiveTheoryPublished;

      private BigNumber _partialTau;

      protected abstract BigNumber ComposeAllInactiveTau();

      public void StartTheory(Theory theory)
      {
         // When a theory was already active, stopping it first fires its own changing/changed
         // pair, so listeners see the old theory leave before the new one is set.
         StopActiveTheory();

         ActiveTheoryChanging?.Invoke();
         ActiveTheory = theory;
         ActiveTheory.Resume();
         _partialTau = null;
         ActiveTheoryChanged?.Invoke();
      }

      public virtual void StopActiveTheory()
      {
         if (ActiveTheory == null)
            return;

         ActiveTheoryChanging?.Invoke();
         ActiveTheory = null;
         _partialTau = null;
         ActiveTheoryChanged?.Invoke();
      }

      public void PublishActiveTheory()
      {
         ActiveTheoryPublishing?.Invoke();
         ActiveTheory?.Publish();
         ActiveTheoryPublished?.Invoke();
      }

      public BigNumber ComposeAllTau()
      {
         if (_partialTau == null)
            _partialTau = ComposeAllInactiveTau();

         BigNumber product = _partialTau;
         if (ActiveTheory != null && ActiveTheory.IsTauSupported())
         {
            BigNumber t = null;

            // A custom theory contributes only if it is official and this object is a
            // CustomTheories; its effective tau is capped at MaxContributingTau. Otherwise the
            // active factor is left out of the product.
            if (ActiveTheory is CustomTheory ct)
            {
               if (ct.IsOfficial)
               {
                  if (this is CustomTheories c)
                     t = c.GetEffectiveTau(ct).Min(CustomTheory.MaxContributingTau);
               }
            }
            else
               t = ActiveTheory.Tau;

            if (t != null)
               product *= (BigNumber.One + t);
         }

         return product;
      }

      public void InvalidateTau()
      {
         _partialTau = null;
      }

      public virtual void Reset(ResetType resetType)
      {
         if (resetType == ResetType.FullReset)
         {
            StopActiveTheory();
            ActiveTheory = null;
         }

         _partialTau = null;
      }
   }
}
