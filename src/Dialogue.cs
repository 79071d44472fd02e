/*
 * Builds Terra's recruitment conversation in code and registers the dialog, its four cues and its
 * three answers in the blueprint cache under fixed GUIDs. Create is the entry point: it reuses an
 * already resolvable dialog, and it builds nothing until Terra's unit blueprint exists. The
 * private factories fill each blueprint's fields through Terra.SetField, giving every collection
 * an empty array or list rather than null. Nodes point at one another only through references made
 * from GUID strings. The answers are built first and name cues that are added to the cache only
 * afterwards; the root dialog is registered last.
 */
using System;
using System.Collections;
using Kingmaker;
using Kingmaker.Blueprints;
using Kingmaker.Blueprints.JsonSystem;
using Kingmaker.DialogSystem;
using Kingmaker.DialogSystem.Blueprints;
using Kingmaker.ElementsSystem;
using Kingmaker.Localization;

namespace TerraCompanion
{
    /// <summary>
    /// Generates Terra's recruitment dialogue at runtime as a small linear conversation:
    ///   Intro: "where am I"  ->  portal flashback  ->  the Empire and "Kefka"  ->  "Take me with you"
    /// The player only picks replies after the portal flashback; Terra's own lines are fixed.
    /// </summary>
    internal static class Dialogue
    {
        // Fixed GUIDs for the generated dialogue, cues and answers.
        internal const string DialogGuid   = "7e44d0007e44d0007e44d0007e44d000";
        /// <summary>
        /// Cue and answer GUIDs are used only inside this class. They tie the nodes together, so
        /// changing one means changing every reference to it as well.
        /// </summary>
        private const string CueIntro      = "7e44d1117e44d1117e44d1117e44d111";
        private const string CuePortal     = "7e44d2227e44d2227e44d2227e44d222";
        private const string CueExplain    = "7e44d3337e44d3337e44d3337e44d333";
        private const string CueJoin       = "7e44d4447e44d4447e44d4447e44d444";
        private const string AnsSafe       = "7e44da117e44da117e44da117e44da11";
        private const string AnsWho        = "7e44da227e44da227e44da227e44da22";
        private const string AnsMove       = "7e44da337e44da337e44da337e44da33";

        /// <summary>
        /// Stays null until Create either finds the dialog already registered or finishes building
        /// it.
        /// </summary>
        internal static BlueprintDialog Blueprint;

        // ---------------- Build ----------------
        internal static void Create()
        {
            var cache = ResourcesLibrary.BlueprintsCache;
            var guid = BlueprintGuid.Parse(DialogGuid);

            // If the dialog GUID already resolves, for example on a second call, that blueprint is
            // kept and nothing is rebuilt, so no duplicate nodes are added to the cache.
            if (ResourcesLibrary.TryGetBlueprint(guid) is BlueprintDialog existing) { Blueprint = existing; return; }
            // The speaker reference points at Terra's unit blueprint, so without it nothing is
            // built and Blueprint keeps its previous value.
            if (Terra.Blueprint == null) return;

            var speaker = MakeSpeaker();

            // -------- answer leaves --------
            MakeAnswer(AnsSafe,  "Terra_A_Safe",   "You're safe now. Whatever a “Kefka” is, it can't reach you here.", CueJoin);
            // Only this reply detours through the explanation cue. The other two go straight to
            // the join cue, so every path ends at CueJoin.
            MakeAnswer(AnsWho,   "Terra_A_Who",    "Kefka? Who is that?",                                              CueExplain);
            MakeAnswer(AnsMove,  "Terra_A_Move",   "Then you'll want to keep moving. Come with us.",                    CueJoin);

            // -------- cues --------
            MakeCue(CueIntro, "Terra_C_Intro", speaker,
                "Ngh... where...? This isn't the floating continent. The air is wrong. All of it is wrong.", CuePortal);

            // The portal cue has no continuation, so the player must pick one of these three
            // answers to move on.
            MakeCue(CuePortal, "Terra_C_Portal", speaker,
                "There was a light — no. A doorway, torn open in the air. Edgar pushed me through it as Kefka's magic came screaming down. He said it would carry me somewhere far from all of this.",
                null, new[] { AnsSafe, AnsWho, AnsMove });

            MakeCue(CueExplain, "Terra_C_Explain", speaker,
                "A madman wearing the power of a god. He burns the world just to hear it scream. To them I was only a weapon. Half-Esper. I don't want to be that thing anymore.",
                CueJoin);

            // With no continuation and no answers, this cue ends the conversation.
            MakeCue(CueJoin, "Terra_C_Join", speaker,
                "But I can still fight. And if this world will have me, I'll fight for it, not against it. Take me with you. I won't let anyone else be dragged into the dark alone.", null);

            // -------- the root dialogue --------
            var root = new BlueprintDialog();
            root.AssetGuid          = guid;
            Terra.SetField(root, "name",              "Terra_Dialog");
            Terra.SetField(root, "Components",        new BlueprintComponent[0]);
            Terra.SetField(root, "Type",              DialogType.Common);
            // The conversation always starts at the intro cue, which continues automatically to
            // the portal cue.
            Terra.SetField(root, "FirstCue",          NewCueSelection(CueIntro));
            Terra.SetField(root, "Conditions",        NewConditions());
            Terra.SetField(root, "StartActions",      EmptyActions());
            Terra.SetField(root, "FinishActions",     EmptyActions());
            Terra.SetField(root, "ReplaceActions",    EmptyActions());

            // Registered only after every cue and answer it leads to has been added.
            cache.AddCachedBlueprint(guid, root);
            Blueprint = root;
            Main.Log.Log("[TerraCompanion] Registered Terra recruit dialogue.");
        }

        // ---------------- Blueprint factories ----------------

        private static void MakeCue(string guid, string name, DialogSpeaker speaker, string text,
                                    string continueTo = null, string[] answers = null)
        {
            // Builds one cue, gives it empty conditions and actions, attaches any answer
            // references and a continuation, and caches it under its GUID.
            var cue = new BlueprintCue();
            cue.AssetGuid = BlueprintGuid.Parse(guid);
            Terra.SetField(cue, "name", name);
            Terra.SetField(cue, "Components", new BlueprintComponent[0]);
            Terra.SetField(cue, "Text",       Terra.MakeString(name + ".Text", text));
            Terra.SetField(cue, "Speaker",    speaker);
            Terra.SetField(cue, "Conditions", NewConditions());
            Terra.SetField(cue, "OnShow",     EmptyActions());
            Terra.SetField(cue, "OnStop",     EmptyActions());

            // The answers list is built through reflection from the field's own generic list type.
            Type listType = Terra.Field(cue, "Answers").FieldType;
            var list = (IList)Activator.CreateInstance(listType);
            if (answers != null)
            {
                // The element type is the list's single generic argument, and Terra.MakeRef builds
                // each answer reference with that type.
                Type elem = listType.GetGenericArguments()[0];
                foreach (string a in answers) list.Add(Terra.MakeRef(elem, a));
            }
            Terra.SetField(cue, "Answers", list);

            // A cue without a follow-up gets an empty selection rather than none.
            Terra.SetField(cue, "Continue",
                continueTo != null ? NewCueSelection(continueTo) : NewCueSelection());

            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(cue.AssetGuid, cue);
        }

        /// <summary>
        /// Builds one reply whose NextCue selection holds exactly one cue, and caches it under its
        /// GUID.
        /// </summary>
        private static void MakeAnswer(string guid, string name, string text, string nextCue)
        {
            var ans = new BlueprintAnswer();
            ans.AssetGuid = BlueprintGuid.Parse(guid);
            Terra.SetField(ans, "name",             name);
            Terra.SetField(ans, "Components",       new BlueprintComponent[0]);
            Terra.SetField(ans, "Text",             Terra.MakeString(name + ".Text", text));
            Terra.SetField(ans, "NextCue",          NewCueSelection(nextCue));
            Terra.SetField(ans, "OnSelect",         EmptyActions());
            Terra.SetField(ans, "ShowConditions",   NewConditions());
            Terra.SetField(ans, "SelectConditions", NewConditions());
            ResourcesLibrary.BlueprintsCache.AddCachedBlueprint(ans.AssetGuid, ans);
        }

        /// <summary>
        /// Builds the speaker shared by every cue, tying each line to Terra's unit blueprint.
        /// </summary>
        private static DialogSpeaker MakeSpeaker()
        {
            var s = new DialogSpeaker();
            // The speaker points at Terra's blueprint by its GUID; the reference is built from the
            // field's own type.
            Terra.SetField(s, "m_Blueprint", Terra.MakeRef(Terra.Field(s, "m_Blueprint").FieldType, Terra.TerraGuid));
            Terra.SetField(s, "NoSpeaker", false);
            return s;
        }

        /// <summary>
        /// CueSelection holding a reference to each of <paramref name="cueGuids"/>, with the
        /// <see cref="Strategy.First"/> strategy.
        /// </summary>
        private static CueSelection NewCueSelection(params string[] cueGuids)
        {
            // Called with no GUIDs, this returns a selection with an empty Cues list, which is
            // what cues without a follow-up receive.
            var sel = new CueSelection();
            Terra.SetField(sel, "Strategy", Strategy.First);
            Type cueListType = Terra.Field(sel, "Cues").FieldType;
            var list = (IList)Activator.CreateInstance(cueListType);
            Type elem = cueListType.GetGenericArguments()[0];
            foreach (string g in cueGuids) list.Add(Terra.MakeRef(elem, g));
            Terra.SetField(sel, "Cues", list);
            return sel;
        }

        /// <summary>
        /// Gives an action list an empty array rather than leaving it null.
        /// </summary>
        private static ActionList EmptyActions()
        {
            var al = new ActionList();
            Terra.SetField(al, "Actions", new GameAction[0]);
            return al;
        }

        /// <summary>
        /// Gives a conditions checker an empty array rather than leaving it null.
        /// </summary>
        private static ConditionsChecker NewConditions()
        {
            var cc = new ConditionsChecker();
            Terra.SetField(cc, "Conditions", new Condition[0]);
            return cc;
        }
    }
}
