// Stand-in of the card game (namespace DiskCardGame): only the members that src/Plugin.cs uses, with
// the game's own drawing reduced to plain text. The four methods the plug-in patches are kept from
// being inlined, so that a patch reaches every caller.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

namespace DiskCardGame
{
    /// <summary>
    /// No members here, so any number casts in and prints as digits; the game's enums name their
    /// values.
    /// </summary>
    public enum Trait { }
    public enum Ability { }
    public enum Tribe { }
    public enum SpecialTriggeredAbility { }
    public enum SpecialStatIcon { None }
    public enum CursorType { Inspect }

    public class CardInfo : ScriptableObject
    {
        public string displayedName;
        public string description;
        public int Attack, Health;
        public List<Trait> traits = new List<Trait>();
        public List<Tribe> tribes = new List<Tribe>();
        public List<Ability> abilities = new List<Ability>();
        public List<SpecialTriggeredAbility> SpecialAbilities = new List<SpecialTriggeredAbility>();
        public List<Texture> Decals = new List<Texture>();
        public bool Sacrificable = true;
        public bool onePerDeck;
        public SpecialStatIcon specialStatIcon;
        public Sprite portraitTex;
        public Texture titleGraphic;
        public EvolveParams evolveParams;
        public IceCubeParams iceCubeParams;
        public TailParams tailParams;

        public string DisplayedNameEnglish => displayedName;
        public List<Ability> Abilities => abilities;
    }

    public class EvolveParams { public CardInfo evolution; }
    public class IceCubeParams { public CardInfo creatureWithin; }
    public class TailParams { public CardInfo tail; }

    public class CardModificationInfo { }

    public class AbilityInfo : ScriptableObject
    {
        public Ability ability;
        public string rulebookName;
        public string rulebookDescription;
    }

    public class ScriptableObjectLoader<T>
    {
        /// <summary>
        /// Starts empty and fills only by hand; the game loads every asset of the type on first
        /// access.
        /// </summary>
        public static List<T> AllData { get; } = new List<T>();
    }

    public class CardRenderInfo
    {
        public CardInfo baseInfo;
        public string nameOverride;
        public int attack, health;
        public Sprite portraitOverride;
        public bool flippedPortrait, hidePortrait, expandedPortrait;
        public Color portraitColor;
        public GameObject prefabPortrait;
        public Texture baseTextureOverride;
    }

    public static class Localization
    {
        // One language here, so the text is its own translation.
        public static string Translate(string text) => text;
        public static string ToUpper(string text) => text.ToUpperInvariant();
    }

    public class SequentialText : MonoBehaviour
    {
        public bool PlayingMessage;
    }

    public class DynamicCardPortrait : MonoBehaviour
    {
        public void ApplyCardInfo(CardInfo info) { }
    }

    public class CardAbilityIcons : MonoBehaviour
    {
        public void UpdateAbilityIcons(CardInfo info, List<CardModificationInfo> mods, PlayableCard card, List<Ability> abilities) { }
    }

    public class CardDisplayer : MonoBehaviour
    {
        public CardInfo info;
        public TextMeshPro nameText, attackText, healthText;
        public SpriteRenderer portraitRenderer, costRenderer;
        public Renderer BaseRenderer;

        public virtual void DisplayInfo(CardRenderInfo renderInfo, PlayableCard playableCard) { }

        public void DisplayNull()
        {
            info = null;
            SetName("");
            attackText.text = healthText.text = "";
            portraitRenderer.enabled = false;
        }

        public void SetName(string name) => nameText.text = name;
        public void SetCostHidden(bool hidden) => costRenderer.gameObject.SetActive(!hidden);
        public void SetAttackHidden(bool hidden) => attackText.gameObject.SetActive(!hidden);
        public void SetHealthHidden(bool hidden) => healthText.gameObject.SetActive(!hidden);
        public void SetCostSprite() { }
        public void SetTextColors(CardRenderInfo renderInfo, PlayableCard playableCard) { }
    }

    public class CardDisplayer3D : CardDisplayer
    {
        public Vector2 defaultHealthTextPos;
        public CardAbilityIcons AbilityIcons;
        public Renderer nameGraphicRenderer, emissivePortraitRenderer;
        public GameObject portraitPrefab, instantiatedPortraitObj;
        public Texture defaultCardBackground;

        // The game's own drawing: the stats as bare numbers beside its icons.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DisplayInfo(CardRenderInfo renderInfo, PlayableCard playableCard)
        {
            info = renderInfo.baseInfo;
            SetName(info.displayedName);
            attackText.text = renderInfo.attack.ToString();
            healthText.text = renderInfo.health.ToString();
        }

        /// <summary>
        /// Always false here; the game works it out from the card.
        /// </summary>
        public static bool EmissionEnabledForCard(CardRenderInfo renderInfo, PlayableCard playableCard) => false;
        public void DisplaySpecialStatIcons(CardRenderInfo renderInfo, PlayableCard playableCard) { }
        public void SetPortraitColor(Color color) { }
        public void UpdateEmissivePortrait(bool enabled) { }
        public void UpdateTribeIcon(CardInfo info) { }
        public void DisplayDecals(List<Texture> decals) { }
        public void SetPortraitExpanded(bool expanded) { }
    }

    public class Card : MonoBehaviour
    {
        public CardInfo Info;
        public CardRenderInfo renderInfo;
        public bool interactableIconsShown;

        // The game's card prefab: a CardDisplayer3D child with its texts and renderers.
        public static T Create<T>(string name) where T : Card, new()
        {
            var displayer = new GameObject("CardDisplayer3D").AddComponent<CardDisplayer3D>();
            displayer.nameText = Child<TextMeshPro>(displayer, "Name");
            displayer.attackText = Child<TextMeshPro>(displayer, "Attack");
            displayer.attackText.transform.localPosition = new Vector3(-0.4f, -0.5f, 0);
            displayer.healthText = Child<TextMeshPro>(displayer, "Health");
            displayer.portraitRenderer = Child<SpriteRenderer>(displayer, "Portrait");
            displayer.costRenderer = Child<SpriteRenderer>(displayer, "Cost");
            displayer.BaseRenderer = Child<Renderer>(displayer, "Base");
            displayer.AbilityIcons = Child<CardAbilityIcons>(displayer, "AbilityIcons");
            displayer.defaultCardBackground = new Texture2D(125, 190) { name = "card_empty" };
            var card = new GameObject(name);
            displayer.transform.parent = card.transform;
            return card.AddComponent<T>();
        }

        private static T Child<T>(Component parent, string name) where T : Component, new()
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child.AddComponent<T>();
        }

        public void SetInfo(CardInfo info) => Info = info;

        public void RenderCard()
        {
            gameObject.GetComponentInChildren<CardDisplayer>().DisplayInfo(renderInfo, this as PlayableCard);
            UpdateInteractableIcons();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateInteractableIcons() => interactableIconsShown = true;
    }

    public class SelectableCard : Card { }

    public class PlayableCardStatus
    {
        public List<Ability> hiddenAbilities = new List<Ability>();
    }

    public class PlayableCard : Card
    {
        public PlayableCardStatus Status;
        public CardSlot Slot => transform.parent?.gameObject.GetComponent<CardSlot>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Awake() => Status = new PlayableCardStatus();
    }

    public class CardSlot : MonoBehaviour
    {
        public PlayableCard Card => gameObject.GetComponentInChildren<PlayableCard>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCursorEnter() { }
    }

    public abstract class AlternateInputInteractable : MonoBehaviour
    {
        public abstract CursorType CursorType { get; }
        public abstract void OnAlternateSelectStarted();
    }

    public class Singleton<T> where T : new()
    {
        // Made on first use.
        public static T Instance { get; } = new T();
    }

    public class ConduitCircuitManager
    {
        /// <summary>
        /// Always false here, so no slot lies in a circuit; the game checks the slot.
        /// </summary>
        public bool SlotIsWithinCircuit(CardSlot slot) => false;
    }

    public class SaveFile
    {
        public bool IsPart3;
    }

    public static class SaveManager
    {
        public static SaveFile SaveFile = new SaveFile();
    }

    public class FirstPersonController
    {
        public AnimationController AnimController = new AnimationController();
    }

    public class AnimationController
    {
        // The object of the animation last played, for the host to look at.
        public GameObject playing;

        // A one-shot animation brings a card in front of the player, a SelectableCard.
        public GameObject PlayOneShotAnimation(string animation, Action onComplete)
        {
            // onComplete is never called here; the game calls it when the animation ends.
            playing = new GameObject(animation);
            Card.Create<SelectableCard>("SelectableCard").transform.parent = playing.transform;
            return playing;
        }
    }
}
