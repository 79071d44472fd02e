// Stand-in for the game's Assembly-CSharp (Kingmaker.*): dialogue blueprints and the controller that
// plays one, cue by cue, following the references through the blueprint cache.
using System.Collections.Generic;
using System.Linq;
using Kingmaker.Blueprints;
using Kingmaker.DialogSystem.Blueprints;
using Kingmaker.ElementsSystem;
using Kingmaker.EntitySystem.Entities;
using Kingmaker.Localization;

namespace Kingmaker.DialogSystem
{
    public enum DialogType { Common }
    public enum Strategy { First }

    public class DialogSpeaker
    {
        public BlueprintUnitReference m_Blueprint;
        public bool NoSpeaker;
    }

    public class CueSelection
    {
        public Strategy Strategy;
        public List<BlueprintCueReference> Cues;

        // With Strategy.First, the first listed cue that resolves; none ends the dialogue.
        public BlueprintCue Select() => Cues?.Select(c => c.Get()).FirstOrDefault(c => c != null);
    }

    public class DialogController
    {
        // The running dialogue; null when none runs.
        public BlueprintDialog Dialog { get; private set; }
        public UnitEntityData Speaker { get; private set; }
        public BlueprintCue CurrentCue { get; private set; }

        public List<BlueprintAnswer> Answers =>
            CurrentCue?.Answers.Select(a => a.Get()).Where(a => a != null).ToList() ?? new List<BlueprintAnswer>();

        public void StartDialog(BlueprintDialog dialog, UnitEntityData speaker)
        {
            Dialog = dialog;
            Speaker = speaker;
            Show(dialog.FirstCue);
        }

        // Goes on from a cue that has no answers; where it has no continuation either, the dialogue ends.
        public void Continue() => Show(CurrentCue.Continue);
        public void SelectAnswer(BlueprintAnswer answer) => Show(answer.NextCue);

        void Show(CueSelection selection)
        {
            CurrentCue = selection?.Select();
            if (CurrentCue == null) { Dialog = null; Speaker = null; }
        }
    }
}

namespace Kingmaker.DialogSystem.Blueprints
{
    public class BlueprintCueReference : BlueprintReference<BlueprintCue> { }
    public class BlueprintAnswerReference : BlueprintReference<BlueprintAnswer> { }

    public class BlueprintDialog : BlueprintScriptableObject
    {
        public DialogType Type;
        public CueSelection FirstCue;
        public ConditionsChecker Conditions;
        public ActionList StartActions, FinishActions, ReplaceActions;
    }

    public class BlueprintCue : BlueprintScriptableObject
    {
        public LocalizedString Text;
        public DialogSpeaker Speaker;
        public ConditionsChecker Conditions;
        public ActionList OnShow, OnStop;
        public List<BlueprintAnswerReference> Answers;
        public CueSelection Continue;
    }

    public class BlueprintAnswer : BlueprintScriptableObject
    {
        public LocalizedString Text;
        public CueSelection NextCue;
        public ActionList OnSelect;
        public ConditionsChecker ShowConditions, SelectConditions;
    }
}
