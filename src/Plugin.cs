/*
 * Turns the game's 3D card face into a text-heavy layout and adds close-up inspection for cards in
 * hand and on the board. Awake stores the plugin DLL's location and applies every Harmony patch in
 * the assembly. Start then loads a blank card image from the same folder into the shared emptycard
 * texture. The DisplayInfo prefix replaces the original method completely: it moves and rewrites
 * the name, cost, attack and health, builds a "Traits" text object that describes the card, and
 * swaps the card background to emptycard. The static scale and attackpos fields keep the first
 * values they see, so every later card is laid out from the same base. The other prefixes stop
 * interactable icon updates and attach close-up handlers to cards and slots.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using DiskCardGame;
using System.Collections.Generic;
using TMPro;

namespace AlternativeRenderer
{
    /// <summary>
    /// BepInEx loads this class as the plugin, using the GUID, name and version constants declared
    /// at the bottom.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        //Harmony patch for actual main
        [HarmonyPatch(typeof(CardDisplayer3D), nameof(CardDisplayer3D.DisplayInfo))]
        public class TurningOffAndSuch
        {
            /// <summary>
            /// Returning false tells Harmony to skip the original DisplayInfo, so this method has
            /// to do every step of displaying the card itself. A null renderInfo or baseInfo shows
            /// an empty card and stops there.
            /// </summary>
            public static bool Prefix(ref CardDisplayer3D __instance, CardRenderInfo renderInfo, PlayableCard playableCard)
            {
                CardDisplayer displayer = __instance;

                if (renderInfo == null || renderInfo.baseInfo == null)
                {
                    displayer.DisplayNull();
                    return false;
                }
                else
                {
                    displayer.info = renderInfo.baseInfo;

                    // A non-empty nameOverride takes priority over the card's English display
                    // name.
                    string name = !string.IsNullOrEmpty(renderInfo.nameOverride) ? renderInfo.nameOverride : displayer.info.DisplayedNameEnglish;
                    //Fixing it so that the right things get cleared, clearing the name as well. Makes it so it's showing the right thing
                    if (__instance.nameText != null)
                    {
                        SequentialText component = __instance.nameText.transform.gameObject.GetComponent<SequentialText>();
                        // The name is only overwritten while no SequentialText message is playing
                        // on that text object, so a message being typed out is not replaced in the
                        // middle.
                        if ((component == null || !component.PlayingMessage) &&
                            __instance.nameText != null)
                            __instance.nameText.text = Localization.ToUpper(Localization.Translate(name));

                        //Changing positions for everything and fixing size
                        __instance.nameText.transform.gameObject.transform.localPosition = __instance.defaultHealthTextPos + Vector2.left * 0.335f + Vector2.up * 0.32f;

                        // An all-zero vector means the scale has not been captured yet. It is
                        // taken once, from the first card that has name text, and every later card
                        // reuses it.
                        if (scale == new Vector3())
                        {
                            scale = __instance.nameText.transform.gameObject.transform.localScale;
                        }
                        // Dividing the cached scale, not the current localScale, keeps repeated
                        // calls from shrinking the name again. For example, a cached scale of 1
                        // gives about 0.909 on every call.
                        __instance.nameText.transform.gameObject.transform.localScale = scale / 1.1f;
                    }

                    // A portrait override wins over the card's own portrait texture.
                    var spr = renderInfo.portraitOverride != null ? renderInfo.portraitOverride : __instance.info.portraitTex;
                    if (displayer.portraitRenderer != null)
                    {
                        displayer.portraitRenderer.enabled = spr != null;
                        if (spr != null)
                        {
                            // A readable copy is made first, and the new sprite uses a pivot near
                            // the bottom edge (0.5, 0.15) at 100 pixels per unit.
                            Texture2D tex = Plugin.MakeReadable(spr.texture);
                            displayer.portraitRenderer.sprite = Sprite.Create(tex, new UnityEngine.Rect(0.0f, 0.0f, tex.width, tex.height),new Vector2(0.5f, 0.15f), 100.0f);
                        }
                    }

                    if (displayer.portraitRenderer != null)
                    {
                        displayer.portraitRenderer.flipX = renderInfo.flippedPortrait;
                    }
                    displayer.SetCostHidden(false);

                    // Same capture-once pattern as scale. Cost, attack, health and traits are all
                    // placed at offsets from this one saved position, so moving the attack text
                    // does not shift the others. For example, the cost sits at attackpos plus
                    // 0.628 right and 0.113 down.
                    if (attackpos == new Vector3())
                    {
                        attackpos = __instance.attackText.gameObject.transform.localPosition;
                    }

                    displayer.costRenderer.gameObject.transform.localPosition = attackpos + Vector3.right * 0.628f + Vector3.down * 0.113f;

                    displayer.SetCostSprite();
                    displayer.SetTextColors(renderInfo, playableCard);
                    displayer.SetAttackHidden(false);
                    displayer.SetHealthHidden(false);
                    // Attack and health are written as sentences, and Mathf.Max turns negative
                    // values into 0. An attack of -2 shows "Has attack of 0".
                    __instance.attackText.text = "Has attack of " + Mathf.Max(0, renderInfo.attack).ToString();

                    __instance.attackText.gameObject.transform.localPosition = attackpos + Vector3.right * 0.115f + Vector3.up * 0.165f;
                    __instance.healthText.text = "Has health of " + Mathf.Max(0, renderInfo.health).ToString();
                    // Setting min and max to the same size fixes the font at 0.14 whatever the
                    // auto-size setting is.
                    __instance.attackText.fontSize = 0.14f;
                    __instance.attackText.fontSizeMin = 0.14f;
                    __instance.attackText.fontSizeMax = 0.14f;
                    // The text scale is derived from the cached name scale, which is 3.17 times
                    // that value.
                    __instance.attackText.transform.localScale = scale * 3.17f;
                    __instance.attackText.alignment = TextAlignmentOptions.Left;
                    __instance.healthText.alignment = TextAlignmentOptions.Left;
                    __instance.healthText.gameObject.transform.localPosition = attackpos + Vector3.right * 0.115f + Vector3.up * 0.1265f;
                    __instance.healthText.fontSize = 0.14f;
                    __instance.healthText.fontSizeMin = 0.14f;
                    __instance.healthText.fontSizeMax = 0.14f;
                    __instance.healthText.transform.localScale = scale * 3.17f;
                    // The child count is logged before and after the Traits lookup, so the log
                    // shows whether a new object was added.
                    Plugin.Log.LogInfo(__instance.healthText.gameObject.transform.parent.gameObject.transform.childCount);
                    GameObject traitContainer = null;
                    // An existing child TextMeshPro named "Traits" under the health text's parent
                    // is reused, so rendering the same card again does not stack copies. If none
                    // is found, the health text object is cloned.
                    TextMeshPro dTraits = __instance.healthText.gameObject.transform.parent.gameObject.GetComponentsInChildren<TextMeshPro>().ToList<TextMeshPro>().Find(pro => pro.gameObject.name == "Traits");
                    if (!dTraits)
                    {
                        traitContainer = UnityEngine.Object.Instantiate<GameObject>(__instance.healthText.gameObject);
                    }
                    else
                    {
                        traitContainer = dTraits.gameObject;
                    }
                    // The clone is reparented and renamed "Traits" so the next call's Find picks
                    // it up.
                    traitContainer.transform.parent = __instance.healthText.gameObject.transform.parent;
                    traitContainer.name = "Traits";
                    Plugin.Log.LogInfo(__instance.healthText.gameObject.transform.parent.gameObject.transform.childCount);
                    TextMeshPro traitText = traitContainer.GetComponent<TextMeshPro>();
                    // Sections are joined with no separators between them. For example, one trait
                    // and one ability give "Traits:X, Abilities:desc, ". With no traits, the
                    // "Traits:" header is dropped.
                    String traits = "Traits:";
                    if (__instance.info.traits.Count == 0)
                    {
                        traits = "";
                    }
                    foreach (Trait trait in __instance.info.traits) //Additional traits lists
                    {
                        traits = traits + trait.ToString() + ", ";
                    }
                    if (__instance.info.Abilities.Count != 0)
                    {
                        traits = traits + "Abilities:";
                    }
                    foreach (Ability ability in __instance.info.Abilities) //List of abilities
                    {
                        // Each ability's rulebook description is looked up by its enum value, and
                        // "[creature]" is replaced with this card's displayed name.
                        traits = traits + ScriptableObjectLoader<AbilityInfo>.AllData.Find(info => info.ability == ability).rulebookDescription.Replace("[creature]", __instance.info.displayedName) + ", ";
                    }
                    if (__instance.info.tribes.Count != 0) //List of tribes
                    {
                        traits = traits + "Of tribes: ";
                        foreach (Tribe tribe in __instance.info.tribes)
                        {
                            traits = traits + " " + tribe.ToString();
                        }
                    }
                    // The evolution, the ice cube contents and the tail below are each summarized
                    // the same way: the name, then attack/health, then the rulebook names of their
                    // abilities.
                    if (__instance.info.evolveParams != null && __instance.info.evolveParams.evolution != null) //Listing what the card evolves into
                    {
                        traits = traits + "Evolves into: " + __instance.info.evolveParams.evolution.displayedName + " defined as " + __instance.info.evolveParams.evolution.Attack.ToString() + "/" + __instance.info.evolveParams.evolution.Health.ToString() + " with abilities";
                        foreach (Ability ability in __instance.info.evolveParams.evolution.Abilities)
                        {
                            traits += " " + ScriptableObjectLoader<AbilityInfo>.AllData.Find(info => info.ability == ability).rulebookName;
                        }

                    }
                    if (__instance.info.iceCubeParams != null && __instance.info.iceCubeParams.creatureWithin != null) //What the card hides in it's ice cube
                    {
                        traits += "Hides in it: " + __instance.info.iceCubeParams.creatureWithin.displayedName + " defined as " + __instance.info.iceCubeParams.creatureWithin.Attack.ToString() + "/" + __instance.info.iceCubeParams.creatureWithin.Health.ToString() + " with abilities ";
                        foreach (Ability ability in __instance.info.iceCubeParams.creatureWithin.Abilities)
                        {
                            traits += " " + ScriptableObjectLoader<AbilityInfo>.AllData.Find(info => info.ability == ability).rulebookName;
                        }
                    }
                    if (__instance.info.tailParams != null && __instance.info.tailParams.tail != null) //Tail bones in prez
                    {
                        traits += "Leaves behind a: " + __instance.info.tailParams.tail.displayedName + " defined as " + __instance.info.tailParams.tail.Attack.ToString() + "/" + __instance.info.tailParams.tail.Health.ToString() + " with abilities ";
                        foreach (Ability ability in __instance.info.tailParams.tail.Abilities)
                        {
                            traits += " " + ScriptableObjectLoader<AbilityInfo>.AllData.Find(info => info.ability == ability).rulebookName;
                        }
                    }
                    // Special triggered abilities are listed by their enum names under a "???: "
                    // label.
                    if (__instance.info.SpecialAbilities.Count != 0)
                    {
                        traits = traits + "???: ";
                        foreach (SpecialTriggeredAbility ability in __instance.info.SpecialAbilities) //List of special abilities
                        {
                            traits = traits + " " + ability.ToString();
                        }
                    }
                    //Simple tags
                    traits += __instance.info.description;
                    // Flag notes are appended after the description, each wrapped in tildes.
                    if (!__instance.info.Sacrificable)
                    {
                        traits += " ~not sacrifice-able~ ";
                    }
                    if (__instance.info.onePerDeck)
                    {
                        traits += " ~one per deck~ ";
                    }
                    if (__instance.info.specialStatIcon != SpecialStatIcon.None)
                    {
                        traits = traits + " Attacks using " + __instance.info.specialStatIcon.ToString();
                    }

                    // The font is fixed at the same tiny size through min and max, so auto-sizing
                    // cannot grow long trait text.
                    traitText.fontSize = 0.04964539f;
                    traitText.fontSizeMin = 0.04964539f;
                    traitText.fontSizeMax = 0.04964539f;
                    traitText.transform.localScale = scale * 6.088f;
                    traitText.alignment = TextAlignmentOptions.Left;
                    Plugin.Log.LogInfo(traits);
                    traitText.text = traits;
                    // The line count is estimated at about 51 characters per line, using integer
                    // division plus one. For example, 120 characters give 2 + 1 = 3 lines.
                    int lines = traits.Length / 51;
                    lines++;
                    // Only the upward part is divided by the line count, because of operator
                    // precedence. With 3 lines the lift is 0.14 / 3 ≈ 0.047, so longer text sits
                    // lower.
                    traitContainer.gameObject.transform.localPosition = attackpos + Vector3.right * 0.345f + Vector3.up * 0.14f / lines;
                }
                List<Ability> hiddenAbilities = (playableCard != null ? playableCard.Status.hiddenAbilities : null);
                // The ability icons get a new empty CardInfo and no modifications, with only the
                // base info's ability list passed in.
                __instance.AbilityIcons.UpdateAbilityIcons(new CardInfo(), new List<CardModificationInfo>(), playableCard, __instance.info.abilities);
                bool slotInCircuit = playableCard != null && playableCard.Slot != null && SaveManager.SaveFile.IsPart3 && Singleton<ConduitCircuitManager>.Instance.SlotIsWithinCircuit(playableCard.Slot);
                __instance.DisplaySpecialStatIcons(renderInfo, playableCard);
                // When a title graphic exists, its renderer is turned on and the text name is
                // cleared below, so the two don't overlap.
                if (__instance.nameGraphicRenderer != null)
                {
                    __instance.nameGraphicRenderer.enabled = renderInfo.baseInfo.titleGraphic != null;
                    __instance.nameGraphicRenderer.material.mainTexture = renderInfo.baseInfo.titleGraphic;
                }
                if (renderInfo.baseInfo.titleGraphic != null)
                    displayer.SetName("");
                // hidePortrait hides the normal and emissive portraits. Color and emission are
                // only updated while the portrait is visible.
                displayer.portraitRenderer.gameObject.SetActive(!renderInfo.hidePortrait);
                if (__instance.emissivePortraitRenderer != null)
                    __instance.emissivePortraitRenderer.gameObject.SetActive(!renderInfo.hidePortrait);
                if (!renderInfo.hidePortrait)
                {
                    __instance.SetPortraitColor(renderInfo.portraitColor);
                    __instance.UpdateEmissivePortrait(CardDisplayer3D.EmissionEnabledForCard(renderInfo, playableCard));
                }
                // The prefab portrait is only rebuilt when it changes. The old instance is
                // destroyed, and the new one is created under the card and raised 1.7 units in
                // world space.
                if (renderInfo.prefabPortrait != __instance.portraitPrefab)
                {
                    if (__instance.instantiatedPortraitObj != null)
                    {
                        __instance.portraitPrefab = null;
                        UnityEngine.Object.Destroy(__instance.instantiatedPortraitObj);
                    }
                    if (renderInfo.prefabPortrait != null)
                    {
                        __instance.portraitPrefab = renderInfo.prefabPortrait;
                        __instance.instantiatedPortraitObj = UnityEngine.Object.Instantiate<GameObject>(__instance.portraitPrefab, __instance.transform);
                        __instance.instantiatedPortraitObj.transform.position = __instance.instantiatedPortraitObj.transform.position + Vector3.up * 1.7f;
                    }
                }
                // A dynamic portrait component on the spawned prefab, if it has one, is given the
                // card's base info.
                if (__instance.portraitPrefab != null)
                {
                    DynamicCardPortrait component = __instance.instantiatedPortraitObj.GetComponent<DynamicCardPortrait>();
                    if (component != null)
                        component.ApplyCardInfo(renderInfo.baseInfo);
                }
                // The tribe icon is given a new empty CardInfo.
                __instance.UpdateTribeIcon(new CardInfo());
                __instance.DisplayDecals(renderInfo.baseInfo.Decals);
                __instance.SetPortraitExpanded(renderInfo.expandedPortrait);
                // A texture override from renderInfo wins. Otherwise the displayer's current
                // default background is used.
                if (renderInfo.baseTextureOverride != null)
                    displayer.BaseRenderer.material.mainTexture = renderInfo.baseTextureOverride;
                else
                    displayer.BaseRenderer.material.mainTexture = __instance.defaultCardBackground;
                // Both the default background and renderInfo's override are then set to emptycard,
                // so later renders of this displayer or renderInfo use the blank card.
                __instance.defaultCardBackground = emptycard;
                renderInfo.baseTextureOverride = emptycard;
                return false;
            }
        }

        /// <summary>
        /// Returning false skips UpdateInteractableIcons entirely on every card.
        /// </summary>
        [HarmonyPatch(typeof(Card), nameof(Card.UpdateInteractableIcons))]
        public class NoInteractablesIDontNeedPlease1
        {
            public static bool Prefix(ref Card __instance)
            {
                
                return false;
            }
        }

        //Awake
        [HarmonyPatch(typeof(PlayableCard), nameof(PlayableCard.Awake))]
        public class NoInteractablesIDontNeedPlease3
        {
            /// <summary>
            /// Each PlayableCard gets a close-up handler as it wakes. Returning true lets the
            /// original Awake run afterward.
            /// </summary>
            public static bool Prefix(ref PlayableCard __instance)
            {
                __instance.gameObject.AddComponent<CloseupCardInteractable>();
                return true;
            }
        }
        //Cursor enter
        [HarmonyPatch(typeof(CardSlot), nameof(CardSlot.OnCursorEnter))]
        public class NoInteractablesIDontNeedPlease2
        {
            
            public static bool Prefix(ref CardSlot __instance)
            {
                // A close-up handler is added to the slot the first time the cursor enters it,
                // and the original OnCursorEnter still runs.
                if (__instance.gameObject.GetComponent<CloseupSlotCardInteractable>() == null)
                    __instance.gameObject.AddComponent<CloseupSlotCardInteractable>();
                return true;
            }
        }

        //Hand interactions
        public class CloseupCardInteractable : DiskCardGame.AlternateInputInteractable
        {
            /// <summary>
            /// The inspect cursor is shown while hovering a card that has this handler.
            /// </summary>
            public override DiskCardGame.CursorType CursorType
            {
                get
                {
                    return DiskCardGame.CursorType.Inspect;
                }
            }

            /// <summary>
            /// The one-shot animation returns an object holding a SelectableCard. The hand card's
            /// info and renderInfo are copied onto it before RenderCard, so it is drawn with the
            /// same overrides. Then it is moved back and to the left.
            /// </summary>
            public override void OnAlternateSelectStarted()
            {
                UnityEngine.GameObject card = Singleton<DiskCardGame.FirstPersonController>.Instance.AnimController.PlayOneShotAnimation("BoonCardTriggerAnimation", null);
                card.GetComponentInChildren<SelectableCard>().SetInfo(base.gameObject.GetComponent<PlayableCard>().Info);
                card.GetComponentInChildren<SelectableCard>().renderInfo = base.gameObject.GetComponent<PlayableCard>().renderInfo;
                card.GetComponentInChildren<SelectableCard>().RenderCard();
                card.gameObject.transform.localPosition += Vector3.back * 0.68f + Vector3.left * 0.465f;
            }
        }

        //Board interactions
        public class CloseupSlotCardInteractable : DiskCardGame.AlternateInputInteractable
        {
            public override DiskCardGame.CursorType CursorType
            {
                get
                {
                    return DiskCardGame.CursorType.Inspect;
                }
            }

            public override void OnAlternateSelectStarted()
            {
                // Nothing happens on an empty slot. Otherwise the PlayableCard is read from the
                // slot's children and shown the same way as a hand card.
                if(base.gameObject.GetComponent<CardSlot>().Card != null)
                {
                    UnityEngine.GameObject card = Singleton<DiskCardGame.FirstPersonController>.Instance.AnimController.PlayOneShotAnimation("BoonCardTriggerAnimation", null);
                    card.GetComponentInChildren<SelectableCard>().SetInfo(base.gameObject.GetComponentInChildren<PlayableCard>().Info);
                    card.GetComponentInChildren<SelectableCard>().renderInfo = base.gameObject.GetComponentInChildren<PlayableCard>().renderInfo;
                    card.GetComponentInChildren<SelectableCard>().RenderCard();
                    card.gameObject.transform.localPosition += Vector3.back * 0.68f + Vector3.left * 0.465f;
                }
            }
        }
        /// <summary>
        /// Unity calls Start after Awake, so Path is already set here. Removing the DLL file name
        /// leaves its folder, where blank_card.png is expected. The 2x2 texture is only a
        /// placeholder that LoadImage resizes.
        /// </summary>
        private void Start()
        {
            byte[] imageData = File.ReadAllBytes(Path.Replace("AlternativeRenderer.dll","") + "blank_card.png");
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(imageData);
            emptycard = texture;

        }
        //Awake
        private void Awake()
        {
            // Inside this class, Path refers to the string field, not System.IO.Path.
            Path = Info.Location;
            Log = Logger;
            Harmony harmony = new Harmony(PluginGuid);
            // PatchAll applies every HarmonyPatch class in this assembly, including the nested
            // ones above.
            harmony.PatchAll();
        }

        /// <summary>
        /// Draws the texture on the GPU into a temporary linear render texture, then reads the
        /// pixels back into a new texture while that target is active. The previously active target
        /// is restored, the temporary one is released, and point filtering keeps pixels sharp. Each
        /// call returns a new Texture2D.
        /// </summary>
        public static Texture2D MakeReadable(Texture2D texture)
        {
            RenderTexture temp = RenderTexture.GetTemporary(texture.width, texture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
            Graphics.Blit(texture, temp);
            var previous = RenderTexture.active;
            RenderTexture.active = temp;
            Texture2D textureR = new Texture2D(texture.width, texture.height);
            textureR.ReadPixels(new Rect(0, 0, temp.width, temp.height), 0, 0);
            textureR.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(temp);
            textureR.filterMode = FilterMode.Point;
            return textureR;
        }

        /// <summary>
        /// Shared blank card background: set in Start, then applied by the DisplayInfo prefix.
        /// </summary>
        public static Texture2D emptycard;

        //Variables
        private const string PluginGuid = "talmerel.inscryption.AlternativeRenderer";
        private const string PluginName = "AlternativeRenderer";
        private const string PluginVersion = "1.0.0";
        /// <summary>
        /// Assigned in Awake. The DisplayInfo prefix writes child counts and the trait text here.
        /// </summary>
        private static ManualLogSource Log;

        private static string Path;

        /// <summary>
        /// A zero vector marks these as not captured yet. DisplayInfo fills them from the first
        /// card it lays out.
        /// </summary>
        private static Vector3 scale = new Vector3();
        private static Vector3 attackpos = new Vector3();
    }

    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "AlternativeRenderer";
        public const string PLUGIN_NAME = "AlternativeRenderer";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
