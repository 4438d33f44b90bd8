/*
 * Registers the nine built-in theories in order with ids 0 through 8 and keeps a direct reference
 * to the convergence-test theory. It gives the base class the tau product of all inactive
 * theories, looks theories up by id, and passes each reset on to every theory after the base
 * reset.
 */
using System.Collections.Generic;

namespace ExponentialIdle
{
   public class Theories : TheoriesBase
   {
      public List<Theory> TheoryList = new List<Theory>();
      public TheoryConvergenceTest TheoryConvergenceTest;

      public Theories() : base()
      {
         TheoryList.Add(new TheoryRecurrenceRelations(0));
         TheoryList.Add(new TheoryDifferentialCalculus(1));
         TheoryList.Add(new TheoryLinearAlgebra(2));
         TheoryList.Add(new TheoryPolynomials(3));
         TheoryList.Add(new TheoryLogisticFunction(4));
         TheoryList.Add(new TheoryIntegralCalculus(5));
         TheoryList.Add(new TheoryNumericalMethods(6));
         TheoryList.Add(new TheoryChaosTheory(7));
         TheoryConvergenceTest = new TheoryConvergenceTest(8);
         TheoryList.Add(TheoryConvergenceTest);
      }

      public void StartTheory(int id)
      {
         // An unknown id does nothing, and the currently active theory keeps running.
         if (GetTheoryById(id, out Theory t))
            StartTheory(t);
      }

      /// <summary>
      /// Multiplies (1 + tau) over each unlocked, tau-supporting theory other than the active one,
      /// and returns One when none qualify. For example, two such theories with tau 9 and 99 give
      /// 10 * 100 = 1000. The base class caches this result until the active theory changes.
      /// </summary>
      protected override BigNumber ComposeAllInactiveTau()
      {
         BigNumber product = BigNumber.One;
         foreach (Theory theory in TheoryList)
         {
            if (ActiveTheory == null || theory.Id != ActiveTheory.Id)
            {
               if (theory.IsUnlocked && theory.IsTauSupported())
                  product *= (BigNumber.One + theory.Tau);
            }
         }
         return product;
      }

      public bool GetTheoryById(int id, out Theory result)
      {
         result = null;

         foreach (Theory item in TheoryList)
         {
            if (item.Id == id)
               result = item;
         }

         return result != null;
      }

      public override void Reset(ResetType resetType)
      {
         base.Reset(resetType);

         foreach (Theory item in TheoryList)
            item.Reset(resetType);
      }
   }
}
