// Stand-in for the Unity player's scene and prefab files: what the code reads at fixed places, in its plainest form.
// Each entry lays out a new component of that type (scene load, Resources.Load of a prefab; Instantiate copies it)
// before it wakes: the number of blank elements of an array it indexes, the children and parts it looks up, a position,
// an animation's atlas frames, a panel hidden at load, a button that the scene wires to a method by name. Art stays blank.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
    public static class SceneData
    {
        public static readonly Dictionary<Type, Action<Component>> Layouts = new Dictionary<Type, Action<Component>>();

        static void Add<T>(Action<T> layout) where T : Component
        {
            Layouts[typeof(T)] = c => layout((T)c);
        }

        /// <summary>The owner's blank children name0..name(n-1).</summary>
        static GameObject[] Blanks(Component owner, string name, int n)
        {
            return Enumerable.Range(0, n).Select(i => owner.transform.FindChild(name + i).gameObject).ToArray();
        }

        static T[] Blanks<T>(Component owner, string name, int n) where T : Component
        {
            return Blanks(owner, name, n).Select(go => go.GetComponent<T>()).ToArray();
        }

        static Texture2D[] Textures(int n)
        {
            return Enumerable.Range(0, n).Select(i => new Texture2D(1, 1, TextureFormat.RGBA32, false)).ToArray();
        }

        static GameObject Prefab(string name)
        {
            return (GameObject)Resources.Load("Prefab/" + name);
        }

        /// <summary>Sprites of those names in the atlas, the frames an animation plays.</summary>
        static void Frames(UIAtlas atlas, params string[] names)
        {
            foreach (string name in names)
                atlas.spriteList.Add(new UIAtlas.Sprite { name = name });
        }

        /// <summary>A die that rolls through its own sprite's frames dice_1..dice_6 and stays.</summary>
        static void Dice(UISprite die)
        {
            FrameAnimation roll = die.GetComponent<FrameAnimation>();
            roll.sprite = die;
            roll.destroy = roll.disappear = false;
            Frames(die.atlas, "dice_1", "dice_2", "dice_3", "dice_4", "dice_5", "dice_6");
        }

        /// <summary>A card that is dragged by itself, at its place in the window.</summary>
        static Card Slot(GameObject go, Vector3 at)
        {
            go.transform.localPosition = at;
            go.GetComponent<UIDragObject>().target = go.transform;
            return go.GetComponent<Card>();
        }

        /// <summary>A child of the owner whose click sends a method's name to the target, as a scene wires a button.</summary>
        static void Button(Component owner, string name, GameObject target, string method)
        {
            UIButtonMessage button = owner.transform.FindChild(name).GetComponent<UIButtonMessage>();
            button.target = target;
            button.functionName = method;
        }

        /// <summary>A row whose click folds its part open and shut: NGUI's button tween on the row, aimed at the part's tween of its y scale (0 folded, 1 open).</summary>
        static void Folding(Component row, GameObject part)
        {
            TweenScale fold = part.GetComponent<TweenScale>();
            fold.from = new Vector3(1, 0, 1);
            fold.enabled = false;
            row.GetComponent<UIButtonTween>().tweenTarget = part;
        }

        static SceneData()
        {
            // Scene `first` and the naming prefab.
            Add<FirstManager>(f =>
            {
                f.role = Blanks(f, "role", 4);
                f.bg_anim = Blanks(f, "bg", 2);
            });
            Add<NewUserName>(n =>
            {
                n.cards = Blanks<UITexture>(n, "card", 4);
                Dice(n.dice);
            });
            Add<WinLogin>(w =>
            {
                w.bgs = Textures(2);
                w.bg.material = new Material(Shader.Find("Unlit/Transparent Colored"));
            });

            // Scene `main`: the hall, its header, its tabs' glow sprites, the chat panel and the two buttons wired by name.
            Add<MainHallManager>(m =>
            {
                foreach (GameObject tab in new[] { m.btnHome, m.btnBattle, m.btnSummon, m.btnContest, m.btnTreasure, m.btnHell, m.btnFate, m.btnBag, m.btnCommunity, m.btnShop })
                    tab.transform.FindChild("glow").GetComponent<UISprite>();
                m.btnChat.AddComponent<ChatWin>();
                Button(m, "btnRank", m.gameObject, "OnRank");
                Button(m, "btnSoul", m.gameObject, "OnSoul");
            });
            Add<MainUserInfo>(u => u.treasure = Blanks(u, "treasure", 3));
            Add<NoviceChest>(c => c.chestTexs = Textures(2));
            Add<SetDialog>(s =>
            {
                foreach (KeyValuePair<UICheckbox, string> box in new Dictionary<UICheckbox, string> { { s.CheckboxMusic, "BtnMusic" }, { s.CheckboxSound, "BtnSound" }, { s.CheckboxEffect, "BtnEffect" } })
                {
                    box.Key.eventReceiver = s.gameObject;
                    box.Key.functionName = box.Value;
                }
            });

            // The hall's battle panel and its result, hidden until a battle.
            Add<BattleManager>(b =>
            {
                b.selfCards = Blanks<Card>(b, "self", 4);
                b.rivalCards = Blanks<Card>(b, "rival", 4);
                b.treasures = Blanks<UITexture>(b, "treasure", 6);
                Frames(b.battleAnim, "skill_trigger trigger_clan_skill life_add life_reduce attack_add attack_reduce damage_add damage_reduce skill_ban god gold fire devil trigger_soul treasure_show treasure_attack_add treasure_damage_add treasure_life_add".Split(' ').Select(s => s + "_1").ToArray());
                b.skillBanAnim = b.attackSkillAnim = b.damageAddSkillAnim = b.damageReduceSkillAnim = b.lifeSkillAnim = b.soulAnim = b.clanAttackAnim = b.battleAnim;
                b.treasureAtlas = new[] { b.battleAnim, b.battleAnim };
                b.gameObject.active = false;
            });
            Add<BattleResult>(r =>
            {
                r.buttons = Blanks(r, "button", 3);
                r.resultBgs = Textures(2);
                r.frameParticlePrefab = Prefab("FrameParticle");
                r.prizeAnimPrefab = Prefab("PrizeAnim");
                r.gameObject.active = false;
            });
            Add<FrameParticle>(p => p.particles = Blanks<ParticleSystem>(p, "particle", 8));
            Add<PrizeAnim>(p => p.frameParticlePrefab = Prefab("FrameParticle"));
            Add<PopUpLevel>(p => p.frameParticlePrefab = Prefab("FrameParticle"));

            // The card windows.
            Add<WinGroup>(w => w.cards = Blanks(w, "card", 4).Select((go, i) => Slot(go, new Vector3(200 * i - 300, 0, 0))).ToArray());
            Add<WinStrengthen>(w =>
            {
                w.backPic = Textures(2);
                w.prefabStrength = Prefab("StrengthenPage");
                w.prefabSkill = Prefab("RefreshSkillPage");
            });
            Add<WinUpStar>(w =>
            {
                w.upCards = Blanks(w, "upCard", 2).Select((go, i) => Slot(go, new Vector3(i == 0 ? -309 : 303, 36, 0))).ToArray();
                w.glows = Blanks<TweenAlpha>(w, "glow", 3);
                w.effects = Blanks<ParticleSystem>(w, "effect", 2);
            });
            Add<WinUpSoul>(w =>
            {
                w.btnSouls = Blanks<MouseEventForward>(w, "soul", 3);
                string[] names = { "攻击", "伤害", "血魂" };
                for (int i = 0; i < 3; i++)
                    w.btnSouls[i].GetComponentInChildren<UILabel>().text = names[i];
            });
            Add<WinBuyCard>(w =>
            {
                Transform[] slots = Blanks(w, "slot", 3).Select(go => go.transform).ToArray();
                w.cards = slots.Select(t => t.FindChild("card").GetComponent<Card>()).ToArray();
                w.prices = slots.Select(t => t.FindChild("price").GetComponent<UILabel>()).ToArray();
                w.buyBtns = slots.Select(t => t.FindChild("buy").gameObject).ToArray();
            });

            // The battle windows.
            Add<WinMap>(w => w.item_detail_map = Prefab("ItemDetailMap"));
            Add<ItemDetailMap>(i => i.cardRole = Blanks<UITexture>(i, "role", 4));
            Add<WinRank>(w => w.prefabPlayer = Prefab("ItemPlayer"));
            Add<WinGrab>(w => w.prefabPlayer = Prefab("ItemPlayer"));
            Add<ItemPlayer>(i => i.role = Blanks<UITexture>(i, "role", 4));
            Add<WinTreasure>(w =>
            {
                w.spallBgs = Blanks<UISprite>(w, "spall_bg", 8);
                w.frameParticlePrefab = Prefab("FrameParticle");
            });
            Add<WinBabel>(w =>
            {
                w.rank = Blanks<UILabel>(w, "rank", 5);
                w.prefab = Prefab("ItemBabel");
            });
            Add<ItemBabel>(i => i.award_count = Enumerable.Range(0, 3).Select(n => i.transform.FindChild("award" + n + "/count").GetComponent<UILabel>()).ToArray());
            Add<WinBoss>(w => w.rank = Blanks<Transform>(w, "rank", 5));
            Add<WinMaze>(w =>
            {
                w.maps = Blanks(w, "map", 6);
                Dice(w.dice.GetComponent<UISprite>());
            });

            // The social window, its rows, and the rows that fold a part of their own open.
            Add<WinSocial>(w =>
            {
                w.tableBgs = Textures(4);
                w.item_social = Prefab("ItemSocial");
                w.item_message = Prefab("ItemMessage");
            });
            Add<ItemSocial>(i => i.role = Blanks<UITexture>(i, "role", 4));
            Add<ItemMessage>(i =>
            {
                i.content.transform.parent = i.transform.FindChild("detail");
                Folding(i, i.content.transform.parent.gameObject);
            });
            Add<ItemVIP>(i =>
            {
                i.bg.parent = i.transform.FindChild("detail");
                Folding(i, i.bg.parent.gameObject);
            });
            Add<ItemRechargeType>(i =>
            {
                i.bg.parent = i.allBtn.transform.parent = i.transform.FindChild("detail");
                Folding(i, i.bg.parent.gameObject);
            });
            Add<ItemHelp>(i => Folding(i, i.node));
            Add<SlotMachine>(m => m.effects = Blanks<ParticleSystem>(m, "effect", 8));
        }
    }
}
