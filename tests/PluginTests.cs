/*
 * Exercises the plug-in against the simplified game: a static constructor adds the Plugin
 * component once, and each test builds a card through Card.Create, sets its info and render info,
 * calls RenderCard, then reads back the named TextMeshPro children, the portrait sprite or the
 * base texture. The close-up tests right-click a card or a slot and inspect the object left in
 * AnimationController.playing. The plug-in, that controller,
 * ScriptableObjectLoader<AbilityInfo>.AllData and Plugin.emptycard all outlive a single test, so
 * the tests run one at a time, and a test clears playing before it relies on that field being
 * empty.
 */
using System;
using System.Linq;
using AlternativeRenderer;
using DiskCardGame;
using TMPro;
using UnityEngine;
using Xunit;

// The Harmony patches and Plugin's static fields belong to the whole process: the plug-in is
// loaded once, as the example loads it, and the tests do not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
    /// <summary>
    /// A static constructor runs once, before the first test touches PluginTests, so the plug-in is
    /// loaded a single time for the whole run, the same way the example loads it.
    /// </summary>
    static PluginTests() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();

    /// <summary>
    /// Every test shares this one controller, so playing still holds the close-up left by an
    /// earlier test until something overwrites it or sets it to null.
    /// </summary>
    private static AnimationController Animations => Singleton<FirstPersonController>.Instance.AnimController;

    private static CardInfo Info(string name = "Stoat", int attack = 1, int health = 2) =>
        new CardInfo { name = name, displayedName = name, Attack = attack, Health = health };

    /// <summary>
    /// With no renderInfo given, the shown stats are copied from the card's own Attack and Health.
    /// </summary>
    private static PlayableCard Render(CardInfo info, CardRenderInfo renderInfo = null)
    {
        var card = Card.Create<PlayableCard>(info.name);
        card.SetInfo(info);
        card.renderInfo = renderInfo ?? new CardRenderInfo { baseInfo = info, attack = info.Attack, health = info.Health };
        card.RenderCard();
        return card;
    }

    /// <summary>
    /// Single throws unless exactly one child has this name, so every lookup also checks that a
    /// redraw has not added a second text of that name.
    /// </summary>
    private static string Text(Card card, string name) =>
        card.gameObject.GetComponentsInChildren<TextMeshPro>().Single(text => text.gameObject.name == name).text;

    private static CardDisplayer3D Displayer(Card card) => card.gameObject.GetComponentInChildren<CardDisplayer3D>();

    [Fact]
    public void LoadReadsTheBlankCardBesideThePlugin()
    {
        // The size is all that can be checked, because LoadImage here only reads the width and
        // height from the image header.
        Assert.Equal((125, 190), (Plugin.emptycard.width, Plugin.emptycard.height));
    }

    [Fact]
    public void CardIsDrawnAsText()
    {
        var info = Info("Stoat", 2, 3);
        info.traits.Add((Trait)2);
        info.tribes.Add((Tribe)4);
        info.abilities.Add((Ability)7);
        // AllData is static, so this entry stays for later tests too; the expected text at 678
        // shows "[creature]" replaced by the card's displayed name.
        ScriptableObjectLoader<AbilityInfo>.AllData.Add(new AbilityInfo { ability = (Ability)7, rulebookDescription = "When [creature] is played, draw a card." });
        info.portraitTex = Sprite.Create(new Texture2D(4, 8), new Rect(0, 0, 4, 8), new Vector2(0.5f, 0.5f), 1);
        var card = Render(info, new CardRenderInfo { baseInfo = info, attack = 2, health = 3, flippedPortrait = true });

        Assert.Equal("STOAT", Text(card, "Name"));
        Assert.Equal("Has attack of 2", Text(card, "Attack"));
        Assert.Equal("Has health of 3", Text(card, "Health"));
        // Trait 2, the ability's rulebook text with Stoat filled in, and tribe 4 are all joined
        // into the single "Traits" text.
        Assert.Equal("Traits:2, Abilities:When Stoat is played, draw a card., Of tribes:  4", Text(card, "Traits"));
        SpriteRenderer portrait = Displayer(card).portraitRenderer;
        Assert.True(portrait.enabled && portrait.flipX);
        Assert.NotSame(info.portraitTex.texture, portrait.sprite.texture);
        // The portrait is copied to a new texture of the same 4x8 size with Point filtering, while
        // a new Texture2D defaults to bilinear.
        Assert.Equal((4, 8, FilterMode.Point), (portrait.sprite.texture.width, portrait.sprite.texture.height, portrait.sprite.texture.filterMode));
        // The pivot (0.5, 0.15) and 100 pixels per unit replace the source sprite's (0.5, 0.5) and
        // 1.
        Assert.Equal((0.5f, 0.15f, 100f), (portrait.sprite.pivot.x, portrait.sprite.pivot.y, portrait.sprite.pixelsPerUnit));
    }

    [Fact]
    public void InteractableIconsNeverShow()
    {
        var card = Render(Info());
        // Called directly after rendering, UpdateInteractableIcons still leaves the flag false,
        // whereas the unpatched method sets it to true.
        card.UpdateInteractableIcons();
        Assert.False(card.interactableIconsShown);
    }

    [Fact]
    public void RightClickInTheHandShowsTheCardCloseUp()
    {
        var card = Render(Info("Bullfrog"));
        var closeup = card.gameObject.GetComponent<AlternateInputInteractable>();
        Assert.Equal(CursorType.Inspect, closeup.CursorType);

        closeup.OnAlternateSelectStarted();

        Assert.Equal("BoonCardTriggerAnimation", Animations.playing.name);
        var shown = Animations.playing.GetComponentInChildren<SelectableCard>();
        Assert.Same(card.Info, shown.Info);
        Assert.Same(card.renderInfo, shown.renderInfo);
        Assert.Equal("BULLFROG", Text(shown, "Name"));
        Assert.Equal(new Vector3(-0.465f, 0, -0.68f), Animations.playing.transform.localPosition);
    }

    [Fact]
    public void RightClickOnTheBoardShowsTheSlotsCardCloseUp()
    {
        var slot = new GameObject("CardSlot").AddComponent<CardSlot>();
        Render(Info("Mantis")).transform.parent = slot.transform;
        // A slot has no right-click component until the cursor has entered it.
        Assert.Null(slot.gameObject.GetComponent<AlternateInputInteractable>());

        slot.OnCursorEnter();
        slot.gameObject.GetComponent<AlternateInputInteractable>().OnAlternateSelectStarted();
        Assert.Equal("MANTIS", Text(Animations.playing.GetComponentInChildren<SelectableCard>(), "Name"));

        // An empty slot shows nothing.
        var empty = new GameObject("CardSlot").AddComponent<CardSlot>();
        // The Mantis close-up is still in playing, so it is cleared first; afterwards, null means
        // the empty slot played nothing.
        Animations.playing = null;
        empty.OnCursorEnter();
        empty.gameObject.GetComponent<AlternateInputInteractable>().OnAlternateSelectStarted();
        Assert.Null(Animations.playing);
    }

    [Fact]
    public void MakeReadableCopiesThroughARenderTexture()
    {
        var source = new Texture2D(3, 5);
        var before = new RenderTexture();
        // MakeReadable has to put back whatever render texture was active before the call, as the
        // last assertion checks.
        RenderTexture.active = before;

        Texture2D copy = Plugin.MakeReadable(source);

        Assert.NotSame(source, copy);
        Assert.Equal((3, 5, FilterMode.Point), (copy.width, copy.height, copy.filterMode));
        Assert.Same(before, RenderTexture.active);
    }

    [Fact]
    public void NegativeStatsShowZero()
    {
        // Stats of -1 and -2 are both shown as 0.
        var card = Render(Info("Stump", -1, -2));
        Assert.Equal("Has attack of 0", Text(card, "Attack"));
        Assert.Equal("Has health of 0", Text(card, "Health"));
    }

    [Fact]
    public void NameRules()
    {
        var info = Info("Stoat");
        // A nameOverride replaces the card's name and is upper-cased; a title graphic leaves the
        // name empty; and while a SequentialText message is playing, the name is not rewritten, so
        // it stays STOAT despite the override.
        Assert.Equal("STINKBUG", Text(Render(info, new CardRenderInfo { baseInfo = info, nameOverride = "Stinkbug" }), "Name"));

        info.titleGraphic = new Texture2D(2, 2);
        Assert.Equal("", Text(Render(info), "Name"));
        info.titleGraphic = null;

        var card = Render(info);
        card.renderInfo.nameOverride = "Stinkbug";
        Displayer(card).nameText.gameObject.AddComponent<SequentialText>().PlayingMessage = true;
        card.RenderCard();
        Assert.Equal("STOAT", Text(card, "Name"));
    }

    [Fact]
    public void TraitsTextHasNoEmptyLabelAndIsReusedOnRedraw()
    {
        var card = Render(Info());
        Assert.False(Text(card, "Traits").StartsWith("Traits:"));
        // Redrawing reuses the existing "Traits" text rather than adding another child, so the
        // child count stays the same.
        int children = Displayer(card).transform.childCount;

        card.RenderCard();

        Assert.Equal(children, Displayer(card).transform.childCount);
        Assert.Single(card.gameObject.GetComponentsInChildren<TextMeshPro>(), text => text.gameObject.name == "Traits");
    }

    [Fact]
    public void LinkedCardsAreListedOnlyWhenTheyExist()
    {
        var info = Info();
        info.evolveParams = new EvolveParams();
        info.iceCubeParams = new IceCubeParams();
        info.tailParams = new TailParams();
        // Link parameters whose linked card is null add nothing to the text.
        Assert.Equal("", Text(Render(info), "Traits"));

        info.evolveParams.evolution = Info("Elk", 2, 4);
        info.iceCubeParams.creatureWithin = Info("Bat", 2, 1);
        info.tailParams.tail = Info("Tail", 0, 2);
        // Each linked card is written as "label: name defined as attack/health with abilities", in
        // the order evolution, creature within, tail.
        Assert.Equal("Evolves into: Elk defined as 2/4 with abilities" +
            "Hides in it: Bat defined as 2/1 with abilities " +
            "Leaves behind a: Tail defined as 0/2 with abilities ", Text(Render(info), "Traits"));
    }

    [Fact]
    public void TagsAreListed()
    {
        var info = Info();
        info.description = "A rock.";
        info.Sacrificable = false;
        info.onePerDeck = true;
        info.specialStatIcon = (SpecialStatIcon)1;
        // The description is followed by one marker for each non-default tag and then by the
        // special stat icon's number, here 1.
        Assert.Equal("A rock. ~not sacrifice-able~  ~one per deck~  Attacks using 1", Text(Render(info), "Traits"));
    }

    [Fact]
    public void BackgroundIsTheDefaultOnceThenTheBlankCard()
    {
        var card = Render(Info());
        CardDisplayer3D displayer = Displayer(card);
        // The first draw keeps the default card_empty texture on the base, but it stores
        // Plugin.emptycard as the override, so the later draws use emptycard unless another
        // override is given.
        Assert.Equal("card_empty", displayer.BaseRenderer.material.mainTexture.name);
        Assert.Same(Plugin.emptycard, card.renderInfo.baseTextureOverride);

        card.renderInfo = new CardRenderInfo { baseInfo = card.Info };
        card.RenderCard();
        Assert.Same(Plugin.emptycard, displayer.BaseRenderer.material.mainTexture);

        var background = new Texture2D(2, 2);
        card.renderInfo = new CardRenderInfo { baseInfo = card.Info, baseTextureOverride = background };
        card.RenderCard();
        Assert.Same(background, displayer.BaseRenderer.material.mainTexture);
    }

    [Fact]
    public void RenderInfoWithNoCardShowsTheNullCard()
    {
        var card = Render(Info());
        // A render info with no baseInfo and a null render info both leave the displayer with no
        // info.
        card.renderInfo = new CardRenderInfo();
        card.RenderCard();
        Assert.Null(Displayer(card).info);
        Assert.Equal("", Text(card, "Name"));

        card.renderInfo = null;
        card.RenderCard();
        Assert.Null(Displayer(card).info);
    }
}
