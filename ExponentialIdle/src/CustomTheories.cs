/*
 * Keeps the installed custom theory descriptors and their saved per-theory states, and gives each
 * theory id a numeric id and a tau symbol by sorting official theories first, then repository
 * theories, then the rest by name. Starting a theory builds services from the descriptor's
 * permissions, restores saved progress into a new CustomTheory and passes it to the base class.
 * Stopping serializes the progress back into its state unless a full reset is running. Adding,
 * setting or removing entries rebuilds the id map and fires IdsInvalidated. Inactive official
 * states add to total tau as a product of capped factors.
 */
using ExponentialIdle.Js;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExponentialIdle
{
    public class CustomTheories : TheoriesBase
    {
        ServiceCreator _serviceCreator;
        /// <summary>
        /// True only while a full reset runs, so that StopActiveTheory skips committing state if it
        /// is reached during that reset.
        /// </summary>
        bool _preventCommit;

        public List<CustomTheoryDescriptor> Descriptors { get; private set; } = new List<CustomTheoryDescriptor>();
        public List<CustomTheoryState> States { get; private set; } = new List<CustomTheoryState>();

        public CustomTheory ActiveCustomTheory => ActiveTheory as CustomTheory;

        /// <summary>
        /// Maps a theory's script id to its numeric id. InvalidateScriptIdToId rebuilds it from
        /// scratch, and GetIdFromScriptId reads it.
        /// </summary>
        Dictionary<string, int> _scriptIdToId = new Dictionary<string, int>();

        /// <summary>
        /// Invoked at the end of every rebuild of the id map, after all numeric ids have been
        /// reassigned.
        /// </summary>
        public Action IdsInvalidated { get; set; } = null;

        public CustomTheories(ServiceCreator serviceCreator)
        {
            _serviceCreator = serviceCreator;
        }

        /// <summary>
        /// Overwrites the first descriptor with the same Id in place, so its list position is kept.
        /// Otherwise the descriptor is appended. Ids and tau are then recomputed.
        /// </summary>
        public void AddOrReplaceDescriptor(CustomTheoryDescriptor newDescriptor)
        {
            bool replaced = false;

            for (var i = 0; i < Descriptors.Count; i++)
            {
                if (Descriptors[i].Id == newDescriptor.Id)
                {
                    Descriptors[i] = newDescriptor;
                    replaced = true;
                    break;
                }
            }

            if (!replaced)
            {
                Descriptors.Add(newDescriptor);
            }

            InvalidateScriptIdToId();
            InvalidateTau();
        }

        /// <summary>
        /// Takes the caller's list itself rather than a copy, so later changes made here show up in
        /// that list. Only the id map is rebuilt here, not tau.
        /// </summary>
        public void SetDescriptors(List<CustomTheoryDescriptor> descriptors)
        {
            Descriptors = descriptors;
            InvalidateScriptIdToId();
        }

        public void SetStates(List<CustomTheoryState> states)
        {
            States = states;
            InvalidateScriptIdToId();
        }

        public bool IsDescriptorInState(CustomTheoryDescriptor descriptor)
        {
            for (var i = 0; i < States.Count; i++)
            {
                if (States[i].Id == descriptor.Id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 for an id that is not in the map.
        /// </summary>
        public int GetIdFromScriptId(string scriptId)
        {
            if (_scriptIdToId.TryGetValue(scriptId, out var result))
            {
                return result;
            }

            return -1;
        }

        void InvalidateScriptIdToId()
        {
            // Sort key per script id. Descriptors are written after states, so for an id present
            // in both, the installed descriptor's url, release order and name win.
            var scriptIdToKey = new Dictionary<string, string>();

            foreach (var state in States)
            {
                scriptIdToKey[state.Id] = ComputeEntryKey(state.Url, state.Id, state.ReleaseOrder, state.Name);
            }

            foreach (var descriptor in Descriptors)
            {
                scriptIdToKey[descriptor.Id] = ComputeEntryKey(descriptor.Url, descriptor.Id, descriptor.ReleaseOrder, descriptor.Name);
            }

            // Union removes duplicates, so an id found both as a descriptor and as a state
            // receives a single number.
            var unionIds = Descriptors.Select(d => d.Id).Union(States.Select(s => s.Id)).ToList();
            // Numbers are handed out from 9 upward in sorted order. For example, three theories
            // sorted as A, B, C get 9, 10 and 11.
            var currId = 9;

            _scriptIdToId.Clear();

            // Keys compare as strings. An official theory with release order 3 has key "1-3" and
            // sorts before any repository key "2-…", which in turn sorts before local keys
            // "3-name".
            unionIds.Sort((v1, v2) => scriptIdToKey[v1].CompareTo(scriptIdToKey[v2]));

            foreach (var entry in unionIds)
            {
                _scriptIdToId[entry] = currId++;
            }

            IdsInvalidated?.Invoke();

            string ComputeEntryKey(string url, string scriptId, int providedOrder, string name)
            {
                var releaseOrder = 0;

                // The built-in order for the four known theory ids takes precedence over the order
                // supplied by the descriptor or state.
                if (!TryGetTheoryDefaultReleaseOrder(scriptId, out releaseOrder))
                {
                    releaseOrder = providedOrder;
                }

                if (CustomTheoryRepository.IsOfficial(url))
                {
                    return "1-" + releaseOrder;
                }

                if (CustomTheoryRepository.IsFromRepository(url))
                {
                    return "2-" + releaseOrder;
                }

                return "3-" + name;
            }
        }

        /// <summary>
        /// The subscript is the numeric id plus one. Id 9 gives τ with subscript 10, and an unknown
        /// id (-1) gives subscript 0.
        /// </summary>
        public string GetSymbol(string id)
        {
            return "τ" + Theory.GetSubscript(GetIdFromScriptId(id) + 1);
        }

        public string GetSymbol(CustomTheoryState state)
        {
            return GetSymbol(state.Id);
        }

        public string GetSymbol(CustomTheoryDescriptor descriptor)
        {
            return GetSymbol(descriptor.Id);
        }

        /// <summary>
        /// Does nothing when no descriptor has this id. onServiceCreated sees the services before
        /// the theory is constructed with them.
        /// </summary>
        public void StartTheory(string id, Action<Services> onServiceCreated = null)
        {
            if (GetDescriptorById(id, out var descriptor))
            {
                var performGA = descriptor.Permissions.Contains(PermissionsProxy.PERFORM_GAME_ACTIONS);
                var isOfficial = descriptor.IsOfficial;
                var services = _serviceCreator.Create(isOfficial, performGA);

                onServiceCreated?.Invoke(services);

                var isSdk = descriptor.Url == CustomTheoryDescriptor.SdkUrl;
                var customTheory = new CustomTheory(GetIdFromScriptId(descriptor.Id), descriptor.Id, descriptor.Script, isOfficial, isSdk, services, this);

                // Saved progress is loaded before the base class receives the theory, so the
                // theory starts with its restored values.
                RestoreTheoryState(id, customTheory);
                StartTheory(customTheory);
                InvalidateTau();
            }
        }

        /// <summary>
        /// The commit runs first, while ActiveTheory still refers to the running theory. The base
        /// stop clears it afterwards.
        /// </summary>
        public override void StopActiveTheory()
        {
            if (!_preventCommit)
            {
                CommitActiveTheoryState();
            }

            (ActiveTheory as CustomTheory)?.Unsubscribe();

            base.StopActiveTheory();
        }

        public void CommitActiveTheoryState()
        {
            // Skipped when the script's context reports an error, so a failing run does not
            // overwrite the saved progress.
            if (ActiveTheory is CustomTheory customTheory && !customTheory.Services.Context.HasError)
            {
                var state = GetOrAddState(customTheory.ScriptId);
                Serializer.Serialize(ActiveTheory, out var serialized);

                // An unsupported tau is stored as null and an unsupported completion as -1.
                // ComposeAllInactiveTau ignores states whose tau is null.
                state.Tau = customTheory.IsTauSupported() ? customTheory.Tau : null;
                state.Completion = customTheory.IsCompletionSupported() ? customTheory.GetCompletion() : -1;
                // Both flags are OR-ed into one value. A theory with achievements and story
                // chapters gets HasAchievements | HasStoryChapters.
                state.Flags = (customTheory.AchievementList.Count > 0 ? CustomTheoryState.TheoryFlags.HasAchievements : 0) | (customTheory.StoryChapterList.Count > 0 ? CustomTheoryState.TheoryFlags.HasStoryChapters : 0);
                state.State = serialized;

                if (GetDescriptorById(state.Id, out var desc))
                {
                    state.Version = desc.Version;
                }

                InvalidateTau();
            }
        }

        public void RestoreTheoryState(string id, CustomTheory customTheory)
        {
            // The old state's Url is read before GetOrAddState overwrites it with the descriptor's
            // Url. This is how a change of source is detected.
            GetStateById(id, out var state);
            GetDescriptorById(id, out var descriptor);

            string prevUrl = state?.Url;

            if (prevUrl == null)
            {
                prevUrl = null;
            }

            // GetOrAddState moves the stored Version into PreviousVersion and copies the
            // descriptor's Version. The pair then compares the saved version with the installed
            // one.
            var state2 = GetOrAddState(id);

            var isPrevFromRepo = false;
            var isCurrFromRepo = false;

            var isPrevOfficial = false;
            var isCurrOfficial = false;

            var wasPreMultiplierUpdate = IsPreTauMultiplier4Update(state2.Id, state2.PreviousVersion);
            var isPostMultiplierUpdate = !IsPreTauMultiplier4Update(state2.Id, state2.Version);

            if (prevUrl != null)
            {
                isPrevFromRepo = CustomTheoryRepository.IsFromRepository(prevUrl);
                isPrevOfficial = CustomTheoryRepository.IsOfficial(prevUrl);
            }

            if (descriptor != null)
            {
                isCurrFromRepo = CustomTheoryRepository.IsFromRepository(descriptor.Url);
                isCurrOfficial = CustomTheoryRepository.IsOfficial(descriptor.Url);
            }

            // Saved progress is discarded when a theory newly comes from the repository, or when a
            // repository theory's installed version is lower than the saved one. A fresh state is
            // created in its place.
            if (!isPrevFromRepo && isCurrFromRepo || (state2.Version < state2.PreviousVersion && isPrevFromRepo && isCurrFromRepo))
            {
                RemoveState(id);
                state2 = GetOrAddState(id);
            }

            if (state2.State != null)
            {
                Serializer.Deserialize(customTheory, state2.State);

                // Converts progress saved before the tau-multiplier change to its effective value
                // when both versions are official. For example, eulers_formula saved at version 3
                // with tau 10 and now at version 4 gets tau 10^4.
                if (isPrevOfficial && isCurrOfficial && wasPreMultiplierUpdate && isPostMultiplierUpdate)
                {
                    customTheory.Tau = GetEffectiveTau(state2.Id, state2.PreviousVersion, customTheory.Tau);
                    customTheory.LastPublication = GetEffectiveTau(state2.Id, state2.PreviousVersion, customTheory.LastPublication);
                }

                // Progress made under a non-official source does not carry tau into an official
                // theory.
                if (!isPrevOfficial && isCurrOfficial)
                {
                    customTheory.Tau = BigNumber.Zero;
                }
            }
        }

        /// <summary>
        /// Returns null and adds nothing when no descriptor has this id. Each call on an existing
        /// state shifts Version into PreviousVersion, so a second call makes the two equal.
        /// </summary>
        CustomTheoryState GetOrAddState(string id)
        {
            CustomTheoryState state = null;

            foreach (var customTheoryState in States)
            {
                if (customTheoryState.Id == id)
                {
                    state = customTheoryState;
                    break;
                }
            }

            var isNew = false;

            if (state == null)
            {
                state = new CustomTheoryState();
                isNew = true;
            }

            if (GetDescriptorById(id, out var descriptor))
            {
                state.Url = descriptor.Url;
                state.Id = descriptor.Id;
                state.Name = descriptor.Name;
                state.PreviousVersion = state.Version;
                state.Version = descriptor.Version;
                state.ReleaseOrder = descriptor.ReleaseOrder;

                if (isNew)
                {
                    States.Add(state);
                    InvalidateScriptIdToId();
                }

                return state;
            }

            return null;
        }

        /// <summary>
        /// There is no break, so the last matching descriptor is returned. AddOrReplaceDescriptor
        /// replaces the first match instead.
        /// </summary>
        public bool GetDescriptorById(string id, out CustomTheoryDescriptor result)
        {
            result = null;

            foreach (var d in Descriptors)
            {
                if (d.Id == id)
                {
                    result = d;
                }
            }

            return result != null;
        }

        public bool GetStateById(string id, out CustomTheoryState result)
        {
            result = null;

            foreach (var s in States)
            {
                if (s.Id == id)
                {
                    result = s;
                }
            }

            return result != null;
        }

        /// <summary>
        /// Precedence is the built-in table, then the descriptor, then the saved state, with 1 as
        /// the fallback.
        /// </summary>
        public int GetTheoryReleaseOrder(string id)
        {
            if (TryGetTheoryDefaultReleaseOrder(id, out var releaseOrder))
            {
                return releaseOrder;
            }

            if (GetDescriptorById(id, out var descriptor))
            {
                return descriptor.ReleaseOrder;
            }

            if (GetStateById(id, out var state))
            {
                return state.ReleaseOrder;
            }

            return 1;
        }

        /// <summary>
        /// Only the four listed ids return true, with orders 1 to 4. Any other id leaves
        /// releaseOrder at 0 and returns false.
        /// </summary>
        public bool TryGetTheoryDefaultReleaseOrder(string id, out int releaseOrder)
        {
            releaseOrder = 0;

            if (id == "weierstrass-product-sine")
            {
                releaseOrder = 1;
            }
            else if (id == "SequentialLimits")
            {
                releaseOrder = 2;
            }
            else if (id == "eulers_formula")
            {
                releaseOrder = 3;
            }
            else if (id == "convergents_to_sqrt(2)")
            {
                releaseOrder = 4;
            }

            return releaseOrder > 0;
        }

        /// <summary>
        /// Removes only the first state with the id.
        /// </summary>
        void RemoveStateImpl(string id)
        {
            for (var i = 0; i < States.Count; i++)
            {
                if (States[i].Id == id)
                {
                    States.RemoveAt(i);
                    return;
                }
            }
        }

        void RemoveDescriptorImpl(string id)
        {
            for (var i = 0; i < Descriptors.Count; i++)
            {
                if (Descriptors[i].Id == id)
                {
                    Descriptors.RemoveAt(i);
                    return;
                }
            }
        }

        public void RemoveState(string id)
        {
            RemoveStateImpl(id);
            InvalidateScriptIdToId();
        }

        public void RemoveTheory(string id)
        {
            RemoveStateImpl(id);
            RemoveDescriptorImpl(id);
            InvalidateScriptIdToId();
        }

        /// <summary>
        /// Each id is removed from both lists, and the id map is rebuilt once at the end instead of
        /// once per id.
        /// </summary>
        public void RemoveAllTheories()
        {
            var unionIds = Descriptors.Select(d => d.Id).Union(States.Select(s => s.Id)).ToList();

            foreach (var id in unionIds)
            {
                RemoveStateImpl(id);
                RemoveDescriptorImpl(id);
            }

            InvalidateScriptIdToId();
        }

        /// <summary>
        /// The active theory's own saved state is skipped. Each other official state with a tau
        /// contributes 1 + min(effective tau, MaxContributingTau). Two such states with effective
        /// tau 3 and 0 give 4 × 1 = 4, and none gives 1.
        /// </summary>
        protected override BigNumber ComposeAllInactiveTau()
        {
            var mult = BigNumber.One;

            foreach (var state in States)
            {
                if (ActiveTheory == null || state.Id != ((CustomTheory)ActiveTheory).ScriptId)
                {
                    if (state.Tau != null && state.IsOfficial)
                    {
                        mult *= BigNumber.One + GetEffectiveTau(state).Min(CustomTheory.MaxContributingTau);
                    }
                }
            }

            return mult;
        }

        public BigNumber GetEffectiveTau(CustomTheoryState state)
        {
            return GetEffectiveTau(state.Id, state.Version, state.Tau);
        }

        public BigNumber GetEffectiveTau(CustomTheory theory)
        {
            if (GetDescriptorById(theory.ScriptId, out var descriptor))
            {
                return GetEffectiveTau(theory.ScriptId, descriptor.Version, theory.Tau);
            }

            return BigNumber.Zero;
        }

        /// <summary>
        /// A null tau counts as zero. For versions before the multiplier update, tau is raised to
        /// the fourth power, so 10 becomes 10^4.
        /// </summary>
        public BigNumber GetEffectiveTau(string id, int version, BigNumber tau)
        {
            if (tau == null)
            {
                return BigNumber.Zero;
            }

            if (IsPreTauMultiplier4Update(id, version))
            {
                return tau.Pow(BigNumber.Four);
            }

            return tau;
        }

        /// <summary>
        /// The threshold version differs per id. Any id not listed is never treated as pre-update.
        /// </summary>
        public static bool IsPreTauMultiplier4Update(string id, int version) =>
            (id == "convergents_to_sqrt(2)" && version < 10)
            || (id == "eulers_formula" && version < 4)
            || (id == "SequentialLimits" && version < 7)
            || (id == "weierstrass-product-sine" && version < 4);

        /// <summary>
        /// _preventCommit stays set across base.Reset so a stop inside it saves nothing. Both lists
        /// are then emptied and the flag is cleared.
        /// </summary>
        public override void Reset(ResetType resetType)
        {
            if (resetType == ResetType.FullReset)
            {
                _preventCommit = true;
            }

            base.Reset(resetType);

            if (resetType == ResetType.FullReset)
            {
                Descriptors.Clear();
                States.Clear();
                _preventCommit = false;
            }
        }
    }
}
