/*
 * Adjusts the damage of physical and magic hits through two native hooks that both feed
 * AttackEventAction. It builds an AttackObject for the attacker and for the target. The damage
 * then goes through, in order: the attacker's attributes (keys 1001–1999), the attacker's
 * per-spell bonus, the target's attributes (2001–2999), the target's per-spell defence, and
 * finally GetTransmit. One Transmit instance is carried through every step and collects HP and MP
 * drain and net armor. These are applied only at the end, so armor acts on the damage after all
 * flat and percentage changes. The result is truncated to an int and is never below 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MirPlugin.Event
{
    public class AttackEvent : IDisposable
    {
        /// <summary>
        /// Accumulator shared by both attribute passes. HP and MP are what the attacker drains
        /// back. Armor is the net armor: target armor or magic resistance minus the attacker's
        /// break or pierce.
        /// </summary>
        private class Transmit
        {
            public decimal HP { get; set; }
            public decimal MP { get; set; }
            public decimal Armor { get; set; }
        }
        public MirEvent<AttackActionMagic> HumanAttackEventAction;
        public MirEvent<AttackActionMagic> HumanMagicAttackEventAction;
        /// <summary>
        /// Hooks both handlers into the native events; they stay hooked until Dispose.
        /// </summary>
        public AttackEvent()
        {
            HumanAttackEventAction = new MirEvent<AttackActionMagic>(OutDLL.GetObjectAttackEvent(), HumanAttackEvent);
            HumanMagicAttackEventAction = new MirEvent<AttackActionMagic>(OutDLL.GetObjectMagicAttackEvent(), HumanMagicAttackEvent);
        }

        /// <summary>
        /// Returns false for an empty name or when no boss map is loaded; otherwise a boss is any
        /// name that is a key in BossMap.
        /// </summary>
        private bool IsBoss(string name)
        {
            if (!string.IsNullOrEmpty(name) && AttributePosition.Instance.BossMap != null)
                return AttributePosition.Instance.BossMap.ContainsKey(name);
            return false;
        }

        /// <summary>
        /// Scales damage on a diminishing curve. Armor is divided by 5, then the fraction is 0.06a
        /// / (1 + 0.06a), which approaches 1 but stays below it. Positive armor cuts damage by that
        /// fraction, and negative armor raises it by the same fraction. Example: armor 50 gives a =
        /// 10 and a fraction of 0.6 / 1.6 = 0.375, so 100 damage becomes 62.5, while armor -50
        /// makes it 137.5.
        /// </summary>
        private static decimal GetArmor(decimal damage, decimal armor)
        {
            decimal result;
            armor /= 5m;
            if (armor < 0)
            {
                armor = -armor;
                decimal factor = 0.06m;
                result = factor * armor / (1 + factor * armor);
                result = damage * (1 + result);
            }
            else
            {
                decimal factor = 0.06m;
                result = factor * armor / (1 + factor * armor);
                result = damage * (1 - result);
            }
            // The logged armor is the value after the division and sign flip, not the input.
            LogHelper.Debug(string.Format("GetArmor,damage{0},armor:{1},ret:{2}", damage, armor, result));
            return result;
        }

        /// <summary>
        /// Only attacker keys that lie in 1001–1999 and are defined in AttributeAttackPosition take
        /// part; all others are ignored. Flat items go through Merge. Percentage-style items go
        /// through MergeNotBase with the original nDamage as their base, so they do not compound
        /// with each other. Drain and armor-break items change only transmitValue here.
        /// </summary>
        private decimal GetAttributeAttackPosition(AttackObject attackObject,AttackObject struckObject, decimal damage, decimal nDamage, bool isMagic, Transmit transmitValue)
        {
            var attackList = attackObject.AttributeItems.Where(s => s.Key >= 1001).Where(s => s.Key < 2000);
            if (attackList != null && attackList.Any())
            {
                var type = typeof(AttributeAttackPosition);
                foreach (var p in from s in attackList where Enum.IsDefined(type, s.Key) select s)
                {
                    var attackItem = (AttributeAttackPosition)p.Key;
                    switch (attackItem)
                    {
                        case AttributeAttackPosition.DrawHP:
                            transmitValue.HP += AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},hp：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.HP);
                            break;
                        case AttributeAttackPosition.DrawMP:
                            transmitValue.MP += AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},mp：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.MP);
                            break;
                        case AttributeAttackPosition.RealDamage:
                            damage += AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            break;
                        // The extra damage applies only when the target is a monster whose name is
                        // in the boss map.
                        case AttributeAttackPosition.BossDamage:
                            if (!struckObject.IsHuman && IsBoss(struckObject.Name))
                            {
                                damage += AttributePosition.MergeNotBase(nDamage, p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            }
                            break;
                        // Armor break lowers the net armor for physical hits only; PierceThrough
                        // is the same rule for magic hits.
                        case AttributeAttackPosition.ArmorBreak:
                            if (!isMagic)
                            {
                                transmitValue.Armor -= AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},armor：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.Armor);
                            }
                            break;
                        case AttributeAttackPosition.PierceThrough:
                            if (isMagic)
                            {
                                transmitValue.Armor -= AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},armor：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.Armor);
                            }
                            break;
                        // All twenty AllDamage variants share one rule, so several of them add up,
                        // each against the raw damage.
                        case AttributeAttackPosition.AllDamage:
                        case AttributeAttackPosition.AllDamage1:
                        case AttributeAttackPosition.AllDamage2:
                        case AttributeAttackPosition.AllDamage3:
                        case AttributeAttackPosition.AllDamage4:
                        case AttributeAttackPosition.AllDamage5:
                        case AttributeAttackPosition.AllDamage6:
                        case AttributeAttackPosition.AllDamage7:
                        case AttributeAttackPosition.AllDamage8:
                        case AttributeAttackPosition.AllDamage9:
                        case AttributeAttackPosition.AllDamage10:
                        case AttributeAttackPosition.AllDamage11:
                        case AttributeAttackPosition.AllDamage12:
                        case AttributeAttackPosition.AllDamage13:
                        case AttributeAttackPosition.AllDamage14:
                        case AttributeAttackPosition.AllDamage15:
                        case AttributeAttackPosition.AllDamage16:
                        case AttributeAttackPosition.AllDamage17:
                        case AttributeAttackPosition.AllDamage18:
                        case AttributeAttackPosition.AllDamage19:
                            damage += AttributePosition.MergeNotBase(nDamage, p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            break;
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// Mirrors the attack pass for target keys in 2001–2999, subtracting instead of adding.
        /// Because it runs after the attacker's bonuses, its reductions act on already-raised
        /// damage. Damage may go negative here; the floor of 1 is applied only at the end of
        /// AttackEventAction.
        /// </summary>
        private decimal GetAttributeStruckPosition(AttackObject attackObject, AttackObject struckObject, decimal damage, decimal nDamage, bool isMagic, Transmit transmitValue)
        {
            var struckList = struckObject.AttributeItems.Where(s => s.Key >= 2001).Where(s => s.Key < 3000);
            if (struckList != null && struckList.Any())
            {
                var type = typeof(AttributeStruckPosition);
                foreach (var p in from s in struckList where Enum.IsDefined(type, s.Key) select s)
                {
                    var attackItem = (AttributeStruckPosition)p.Key;
                    switch (attackItem)
                    {
                        case AttributeStruckPosition.ResistDrawHP:
                            transmitValue.HP -= AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},hp：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.HP);
                            break;
                        case AttributeStruckPosition.ResistDrawMP:
                            transmitValue.MP -= AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},mp：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.MP);
                            break;
                        case AttributeStruckPosition.AbsorptionShield:
                            damage -= AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            break;
                        case AttributeStruckPosition.Parry:
                            damage -= AttributePosition.MergeNotBase(nDamage, p.Value.Item1, p.Value.Item2);
                            LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            break;
                        // Dodge zeroes the running damage when a draw between 0 and 10000 does not
                        // exceed the merged value. Items iterated after it, the spell defence and
                        // armor still run, and the final floor turns a dodged hit into 1 damage,
                        // not 0.
                        case AttributeStruckPosition.Dodge:
                            var dodge = AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                            if (dodge > 0)
                            {
                                var ran = RandomCommon.Get(0, 10000);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},ran:{3},dodge:{4}", attackItem, p.Value.Item1, p.Value.Item2, ran, dodge));

                                if (ran <= dodge)
                                {
                                    damage = 0;
                                }
                            }
                            break;
                        // Physical hits add Armor and magic hits add MagicResistance, both into
                        // the same net armor value.
                        case AttributeStruckPosition.Armor:
                            if (!isMagic)
                            {
                                transmitValue.Armor += AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},armor：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.Armor);
                            }
                            break;
                        case AttributeStruckPosition.MagicResistance:
                            if (isMagic)
                            {
                                transmitValue.Armor += AttributePosition.Merge(p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},armor：", attackItem, p.Value.Item1, p.Value.Item2) + transmitValue.Armor);
                            }
                            break;
                        // Damage from a monster in the boss map is reduced, again based on the raw
                        // nDamage.
                        case AttributeStruckPosition.ResistBoss:
                            if (!attackObject.IsHuman && IsBoss(attackObject.Name))
                            {
                                damage -= AttributePosition.MergeNotBase(nDamage, p.Value.Item1, p.Value.Item2);
                                LogHelper.Debug(string.Format("itemType:{0},v1:{1},v2:{2},value：", attackItem, p.Value.Item1, p.Value.Item2) + damage);
                            }
                            break;
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// Applies a per-spell modifier only on magic hits. It adds the value at key 3000 + spell
        /// id on the attacker, or subtracts the value at 5000 + spell id on the target, so spell 12
        /// uses keys 3012 and 5012. Unlike the attribute passes, it gives the running damage to
        /// MergeNotBase, so it scales with every earlier change. A dictionary key matches at most
        /// once, so the loop runs zero or one time.
        /// </summary>
        private decimal GetMagicDamage(AttackObject useObject, int wMagicID, decimal damage, bool isAttack, bool isMagic)
        {
            if (isMagic)
            {
                var attackList = useObject.AttributeItems.Where(s => s.Key == (isAttack ? 3000 : 5000) + wMagicID);
                if (attackList != null && attackList.Any())
                {
                    foreach (var p in attackList)
                    {
                        var result = AttributePosition.MergeNotBase(damage, p.Value.Item1, p.Value.Item2);
                        damage = isAttack ? damage + result : damage - result;
                        LogHelper.Debug(string.Format("wMagicID:{0},v1:{1},v2:{2},value：", wMagicID, p.Value.Item1, p.Value.Item2) + damage);
                    }
                }
            }
            return damage;
        }

        /// <summary>
        /// Snapshot of one participant (native pointer, name, race code and cached attributes),
        /// read once in the constructor.
        /// </summary>
        private class AttackObject
        {
            public IntPtr Object { get; set; }
            public Int32 RaceServer { get; set; }
            public string Name { get; set; }
            public Dictionary<int, Tuple<decimal, decimal>> AttributeItems { get; set; }
            /// <summary>
            /// Race codes 0 and 1 count as human, the same test RecalcAbilitysEvent uses; every
            /// other code is treated as a monster.
            /// </summary>
            public bool IsHuman
            {
                get
                {
                    return RaceServer <= 1;
                }
            }
            public AttackObject(IntPtr obj)
            {
                Object = obj;
                Name = OutDLL.TBaseObject_sCharName(obj);
                RaceServer = OutDLL.TBaseObject_btRaceServer(obj);
                // Humans and monsters are looked up in separate caches by pointer and name.
                if (IsHuman)
                {
                    AttributeItems = UserAttributeCacheFactory.Instance.QueryAttritube(Object, Name);
                }
                else {
                    AttributeItems = UserAttributeCacheFactory.Instance.QueryMonsterAttritube(Object, Name);
                }
            }
        }

        /// <summary>
        /// Here baseObject is the attacker and attackBaseObject the target. Step order matters:
        /// attacker bonuses, then target reductions, then armor on the result.
        /// </summary>
        private int AttackEventAction(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, short wMagicID, int nDamage, bool isMagic)
        {
            decimal lastDamage = nDamage;
            var transmitValue = new Transmit();
            var attackObject = new AttackObject(baseObject);
            var struckObject = new AttackObject(attackBaseObject);

            lastDamage = GetAttributeAttackPosition(attackObject, struckObject, lastDamage, nDamage, isMagic, transmitValue);
            lastDamage = GetMagicDamage(attackObject, wMagicID, lastDamage, true, isMagic);
            lastDamage = GetAttributeStruckPosition(attackObject, struckObject, lastDamage, nDamage, isMagic, transmitValue);
            lastDamage = GetMagicDamage(struckObject, wMagicID, lastDamage, false, isMagic);
            lastDamage = GetTransmit(attackObject, transmitValue, lastDamage);

            if (!isMagic)
            {
                LogHelper.Debug(string.Format("人物物理攻击事件:base:{0},attack:{1},X:{2},Y:{3},Dir:{4},Magic:{5},Damage:{6},resultDamage:{7}",
                  baseObject, attackBaseObject, nX, Ny, btDir, wMagicID, nDamage,lastDamage));
            }
            else
            {
                LogHelper.Debug(string.Format("人物魔法攻击事件:base:{0},attack:{1},X:{2},Y:{3},Dir:{4},Magic:{5},Damage:{6},resultDamage:{7}", baseObject, attackBaseObject, nX, Ny, btDir, wMagicID, nDamage, lastDamage));
            }
           
            // Truncates toward zero and floors at 1, so 62.5 becomes 62, and anything below 1,
            // including a dodged or fully absorbed hit, becomes 1.
            return lastDamage < 1 ? 1 : (int)lastDamage;
        }

        /// <summary>
        /// Drained HP and MP go back to the attacker only when their sum is positive, with each
        /// negative part sent as 0. HP 5 and MP -3 restore 5 HP, while HP 2 and MP -5 restore
        /// nothing. Armor is applied only when the net value is non-zero.
        /// </summary>
        private decimal GetTransmit(AttackObject attackObject, Transmit transmitValue, decimal damage)
        {
            if (transmitValue.HP + transmitValue.MP > 0)
            {
                OutDLL.TBaseObject_IncHealthSpell(attackObject.Object, transmitValue.HP < 0 ? 0 : (int)transmitValue.HP, transmitValue.MP < 0 ? 0 : (int)transmitValue.MP);
            }
            if (transmitValue.Armor != 0)
            {
                damage = GetArmor(damage, transmitValue.Armor);
            }
            return damage;
        }

        /// <summary>
        /// The two pointers are swapped, so the hook's attackBaseObject is treated as the attacker
        /// and its baseObject as the target.
        /// </summary>
        public int HumanAttackEvent(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, short wMagicID, int nDamage)
        {
            return AttackEventAction(attackBaseObject, baseObject, nX, Ny, btDir, wMagicID, nDamage, false);
        }

        /// <summary>
        /// Same as HumanAttackEvent, but it marks the hit as magic, which switches the armor and
        /// spell rules.
        /// </summary>
        public int HumanMagicAttackEvent(IntPtr baseObject, IntPtr attackBaseObject, int nX, int Ny, byte btDir, short wMagicID, int nDamage)
        {
            return AttackEventAction(attackBaseObject, baseObject, nX, Ny, btDir, wMagicID, nDamage, true);
        }

        /// <summary>
        /// Disposes each hook wrapper and nulls its field, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (HumanAttackEventAction != null)
            {
                HumanAttackEventAction.Dispose();
                HumanAttackEventAction = null;
            }
            if (HumanMagicAttackEventAction != null)
            {
                HumanMagicAttackEventAction.Dispose();
                HumanMagicAttackEventAction = null;
            }
        }
    }
}
