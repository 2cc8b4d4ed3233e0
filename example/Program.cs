// The host's part, as the mod loader and the game would do it: loads the plug-in, makes a card from
// the arguments, and right-clicks it in the hand, on the board and on an empty slot.
using System;
using AlternativeRenderer;
using DiskCardGame;
using TMPro;
using UnityEngine;

// NAME, ATTACK and HEALTH are required; an attack or health that is not a whole number prints the
// usage line and exits with 1.
if (args.Length < 3 || !int.TryParse(args[1], out int attack) || !int.TryParse(args[2], out int health))
    return Usage();
var info = new CardInfo { name = args[0], displayedName = args[0], Attack = attack, Health = health };
foreach (string arg in args[3..])
{
    // A limit of 3 keeps colons inside the description: "ability:7:Draws: a card" splits into
    // "ability", "7" and "Draws: a card".
    string[] part = arg.Split(':', 3);
    if (part.Length < 2 || !int.TryParse(part[1], out int number))
        return Usage();
    if (part[0] == "trait")
        info.traits.Add((Trait)number);
    else if (part[0] == "tribe")
        info.tribes.Add((Tribe)number);
    else if (part[0] == "ability" && part.Length == 3)
    {
        info.abilities.Add((Ability)number);
        // Only abilities carry text; the rulebook description is added to the shared list, where
        // it can be found by ability number.
        ScriptableObjectLoader<AbilityInfo>.AllData.Add(new AbilityInfo { ability = (Ability)number, rulebookDescription = part[2] });
    }
    else
        return Usage();
}

new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var card = Card.Create<PlayableCard>(info.name);
card.SetInfo(info);
card.renderInfo = new CardRenderInfo { baseInfo = info, attack = attack, health = health };
card.RenderCard();
Show("In the hand", card);

// All three right-clicks share this one controller; playing holds the latest close-up.
var animations = Singleton<FirstPersonController>.Instance.AnimController;
card.gameObject.GetComponent<AlternateInputInteractable>().OnAlternateSelectStarted();
// playing stays null when nothing was shown, and Show then prints only the title.
Show("Close-up from the hand", animations.playing?.GetComponentInChildren<Card>());

var slot = new GameObject("CardSlot").AddComponent<CardSlot>();
// Once the card is parented under the slot, the slot's Card property finds it as a child.
card.transform.parent = slot.transform;
RightClick(slot);
Show("Close-up from the board", animations.playing?.GetComponentInChildren<Card>());

RightClick(new GameObject("CardSlot").AddComponent<CardSlot>());
Show("Close-up from an empty slot", animations.playing?.GetComponentInChildren<Card>());
return 0;

void RightClick(CardSlot cardSlot)
{
    // Cleared so that an earlier close-up is not reported for this click.
    animations.playing = null;
    // The slot has no right-click component until the cursor enters it, so without this call
    // GetComponent returns null.
    cardSlot.OnCursorEnter();
    cardSlot.gameObject.GetComponent<AlternateInputInteractable>().OnAlternateSelectStarted();
}

static void Show(string title, Card shown)
{
    Console.WriteLine(title + ":");
    if (shown == null)
        return;
    foreach (TextMeshPro text in shown.gameObject.GetComponentsInChildren<TextMeshPro>())
        Console.WriteLine("  " + text.gameObject.name + ": " + text.text);
    Console.WriteLine("  Interactable icons: " + (shown.interactableIconsShown ? "shown" : "hidden"));
}

static int Usage()
{
    Console.Error.WriteLine("usage: Example NAME ATTACK HEALTH [trait:N] [tribe:N] [ability:N:RULEBOOK DESCRIPTION] ...");
    return 1;
}
