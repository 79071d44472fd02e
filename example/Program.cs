// The start: plays the hosts' part. As Unity Mod Manager it loads the mod folder beside this program
// and calls its entry method; as the game it loads saves and areas, runs frames and dialogues and
// draws the mod's menu, driven by one command a line on standard input.
using System.Globalization;
using Kingmaker;
using Kingmaker.DialogSystem.Blueprints;
using Kingmaker.ResourceManagement;
using Kingmaker.UnitLogic.Abilities.Blueprints;
using Kingmaker.UnitLogic.Abilities.Components;
using UnityEngine;
using UnityModManagerNet;

const string Usage = "usage: load <id> | area | gui [text] | walk <x> <z> | tick [n] | say [n] | party";
// The mod is kept for the whole run, because the gui and tick commands call its OnGUI and OnUpdate
// through it.
var mod = UnityModManager.LoadMod(AppContext.BaseDirectory);
Console.WriteLine($"Mod started: {mod.Started}. Portrait folder: {CustomPortraitsManager.Instance.Storage}");
Console.WriteLine(Usage);

BlueprintCue shownCue = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    // Empty entries are dropped, so "tick   3" gives two words and a blank line gives none and
    // runs no command.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length > 0 && !Run(words)) Console.WriteLine(Usage);
    // A new cue is shown with its speaker and numbered answers.
    var cue = Game.Instance?.DialogController.CurrentCue;
    // Only a change of cue prints. Since shownCue starts null, nothing prints before a dialogue
    // starts.
    if (cue != shownCue && cue == null) Console.WriteLine("  (the dialogue ends)");
    else if (cue != shownCue)
    {
        Console.WriteLine($"  {cue.Speaker?.m_Blueprint?.Get()?.CharacterName}: {cue.Text}");
        var answers = Game.Instance.DialogController.Answers;
        // Answers are numbered from 1 to match "say n", which picks Answers[n - 1].
        for (int i = 0; i < answers.Count; i++) Console.WriteLine($"    {i + 1}. {answers[i].Text}");
        if (answers.Count == 0) Console.WriteLine("    (say: go on)");
    }
    shownCue = cue;
}

// Runs one command; false where the command or its argument is not understood.
bool Run(string[] words)
{
    var game = Game.Instance;
    // n stays 1 when no number is given, so a bare tick runs one frame.
    int n = 1;
    float x = 0f, z = 0f;
    // This is true for a bare command or for one whole-number argument, because && binds before
    // ||. For example, "tick 5" sets n to 5, while "tick x" or "tick 1 2" gives false.
    bool count = words.Length == 1 || words.Length == 2 && int.TryParse(words[1], out n);
    // The or pattern tests words[0] against all four names, so load, gui and tick still go on
    // without a save.
    if (game == null && words[0] is "area" or "walk" or "say" or "party")
    {
        Console.WriteLine("Load a save first: load <id>");
        return true;
    }
    switch (words[0])
    {
        case "load" when words.Length == 2:
            Game.LoadSave(words[1]);
            return true;
        case "area" when words.Length == 1:
            game.ReloadArea();
            return true;
        case "gui":
            // Drawn is cleared so that only this draw's lines print, and Press holds the rest of
            // the line only while OnGUI runs.
            GUILayout.Drawn.Clear();
            GUILayout.Press = string.Join(" ", words.Skip(1));
            mod.OnGUI(mod);
            GUILayout.Press = null;
            foreach (var drawn in GUILayout.Drawn) Console.WriteLine("  | " + drawn);
            return true;
        // The invariant culture makes "1.5" parse whatever the system locale is. The main
        // character goes to height 0, so "walk 3 4" puts him at (3, 0, 4).
        case "walk" when words.Length == 3 && float.TryParse(words[1], CultureInfo.InvariantCulture, out x)
                                           && float.TryParse(words[2], CultureInfo.InvariantCulture, out z):
            game.Player.MainCharacter.Position = new Vector3(x, 0f, z);
            foreach (var unit in game.Units) Console.WriteLine($"  {unit.CharacterName} at {unit.Position}");
            return true;
        case "tick" when count && n > 0:
            for (int i = 0; i < n; i++)
            {
                // Game.Instance is null-checked because tick also runs before a save is loaded,
                // and the mod still gets each 1/60 s update.
                Game.Instance?.Tick();
                mod.OnUpdate(mod, 1f / 60f);
            }
            return true;
        // This case comes first so that the later say cases never read Answers when no dialogue
        // runs. A say with a bad argument fails all three say cases and falls to default.
        case "say" when count && game.DialogController.Dialog == null:
            Console.WriteLine("No dialogue runs.");
            return true;
        case "say" when words.Length == 1 && game.DialogController.Answers.Count == 0:
            game.DialogController.Continue();
            return true;
        // With two answers, "say 2" picks Answers[1] and "say 3" falls to default.
        case "say" when words.Length == 2 && count && n >= 1 && n <= game.DialogController.Answers.Count:
            game.DialogController.SelectAnswer(game.DialogController.Answers[n - 1]);
            return true;
        case "party" when words.Length == 1:
            foreach (var unit in game.Player.Party) PrintUnit(unit);
            return true;
        default:
            return false;
    }
}

static void PrintUnit(Kingmaker.EntitySystem.Entities.UnitEntityData unit)
{
    var d = unit.Descriptor;
    Console.WriteLine($"  {unit.CharacterName}: level {d.Progression.CharacterLevel}, HP {d.HPLeft}/{d.Stats.HitPoints.ModifiedValue}");
    foreach (var ability in d.Facts.OfType<BlueprintAbility>())
    {
        // Only the first AbilityResourceLogic counts, and an ability without one prints no amount.
        var resource = ability.Components.OfType<AbilityResourceLogic>().FirstOrDefault()?.RequiredResource;
        Console.WriteLine($"    ability {ability.m_DisplayName}" + (resource == null ? "" : $" ({resource.LocalizedName}: {d.Resources.GetResourceAmount(resource)} left)"));
    }
    Console.WriteLine("    items: " + string.Join(", ", unit.Inventory.Select(i => i.m_DisplayNameText)));
    var avatar = unit.View.CharacterAvatar;
    if (avatar == null) Console.WriteLine("    (no avatar yet)");
    else foreach (var entity in avatar.EquipmentEntities.Where(e => e.name.Contains("Hair")))
    {
        // The pixel is read from the middle of row 0, so for a 128-wide ramp x is 64.
        var ramp = entity.PrimaryRamps[avatar.GetPrimaryRampIndex(entity)];
        Console.WriteLine($"    {entity.name}: ramp {ramp.name} {ramp.GetPixel(ramp.width / 2, 0)}");
    }
}
