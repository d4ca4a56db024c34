/*
 * These tests build profiles in code and roll their previews through GenerateLootPreview. They
 * check the resulting rows' shortnames, amounts and blueprint flags. Each test first starts the
 * program through RuleTable.Start, so item data is loaded. Each simple case is repeated on an
 * advanced profile with the same items, and both must give the same result.
 */
using System.Collections.Generic;
using System.Linq;
using Chaos.UI;
using Xunit;
using static Chaos.Data.DataTable;

namespace Tests
{
    /// <summary>
    /// The loot preview's rules: weighted picks, amounts, stacking, blueprints and scrap. The program is started
    /// first so ItemManager holds the stand-in install's items.
    /// </summary>
    public class PreviewRuleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. It resets the
        /// static ApplyUnstackable flag, which J8's Stack All toggle and the amounts theory change.
        /// </summary>
        public PreviewRuleTests()
        {
            RuleTable.Start();
            ItemPreviewWindow.ApplyUnstackable = false;
        }

        /// <summary>
        /// Rolls one preview into a fresh list, using the profile's own LootMultiplier.
        /// </summary>
        private static List<BaseLootProfile.LootPreview> Roll(BaseLootProfile profile)
        {
            var list = new List<BaseLootProfile.LootPreview>();
            profile.GenerateLootPreview(ref list, profile.LootMultiplier);
            return list;
        }

        /// <summary>
        /// A leaf category: its items only, with no sub-spawns to roll instead.
        /// </summary>
        private static LootSpawn Category(params ItemAmountRanged[] items) => new LootSpawn { Items = items, SubSpawn = new LootSpawn.Entry[0] };

        [Theory]
        [InlineData(3, 1, 0.75)]
        [InlineData(0, 1, 0.0)]
        public void WeightedPick_ChoosesEachEntryByItsShare(int woodWeight, int stonesWeight, double woodShare)
        {
            // A fixed seed makes the 2000 rolls repeatable. Weights 3 and 1 must give wood about
            // 0.75 of the picks, within ±0.03. Weight 0 must never pick wood.
            UnityEngine.Random.InitState(11);
            var simple = new SimpleLootContainerProfile
            {
                MinimumItems = 1, MaximumItems = 1,
                Items = new[] { new ItemAmountWeighted("wood") { Weight = woodWeight }, new ItemAmountWeighted("stones") { Weight = stonesWeight } },
            };
            var advanced = new AdvancedLootContainerProfile
            {
                LootSpawnSlots = new[] { new LootSpawnSlot { NumberToSpawn = 1, Probability = 1, LootDefinition = new LootSpawn { Items = new ItemAmountRanged[0], SubSpawn = new[]
                {
                    new LootSpawn.Entry { Weight = woodWeight, Category = Category(new ItemAmountRanged("wood")) },
                    new LootSpawn.Entry { Weight = stonesWeight, Category = Category(new ItemAmountRanged("stones")) },
                } } } },
            };

            foreach (var profile in new BaseLootProfile[] { simple, advanced })
            {
                var picks = Enumerable.Range(0, 2000).Select(_ => Assert.Single(Roll(profile)).Shortname).ToList();
                Assert.InRange(picks.Count(p => p == "wood") / 2000.0, woodShare - 0.03, woodShare + 0.03);
            }
        }

        [Fact]
        public void SimplePick_DrawsEveryItemOnceBeforeRepeating()
        {
            // With three picks from two items, the pistol must appear in the first two rows
            // despite weight 1 against 100. So each item is drawn once before the list repeats,
            // for all three simple profile kinds.
            var items = new[] { new ItemAmountWeighted("rifle.ak") { Weight = 100 }, new ItemAmountWeighted("pistol.semiauto") { Weight = 1 } };
            foreach (var profile in new BaseLootProfile[]
            {
                new SimpleLootContainerProfile { MinimumItems = 3, MaximumItems = 3, Items = items },
                new SimpleNPCLootProfile { MinimumItems = 3, MaximumItems = 3, Items = items },
                new SimpleCustomLootProfile { MinimumItems = 3, MaximumItems = 3, Items = items },
            })
            {
                var rows = Roll(profile).Select(r => r.Shortname).ToList();
                Assert.Equal(3, rows.Count);
                Assert.Contains("pistol.semiauto", rows.Take(2));
            }
        }

        /// <summary>
        /// One item rolled twice (a simple list refilled, a slot spawned twice), multiplier 2; the rows' amounts.
        /// </summary>
        [Theory]
        [InlineData("wood", 5, 5, false, false, 0, "20")]
        [InlineData("wood", 5, 5.4, false, false, 0, "20")]
        [InlineData("wood", 5, 5, true, false, 0, "5 5")]
        [InlineData("wood", 5, 5.4, true, false, 0, "5 5")]
        [InlineData("rifle.ak", 1, 1, false, false, 0, "1 1")]
        [InlineData("largemedkit", 1, 1.5, false, false, 0, "1 1")]
        [InlineData("rifle.ak", 1, 1, false, true, 0, "4")]
        [InlineData("wood", 5, 5, false, false, 1, "1bp 1bp")]
        public void Amounts_FollowStackingMultiplierAndBlueprintRules(string shortname, float min, float max, bool dontMultiply, bool applyUnstackable, float blueprintChance, string expected)
        {
            // The static flag is restored in finally, so that a failing case does not leave it set
            // for later tests.
            ItemPreviewWindow.ApplyUnstackable = applyUnstackable;
            try
            {
                // Cases traced: wood 5 to 5, doubled twice, stacks into one row of 20, and a max
                // of 5.4 gives the same 20. DontMultiply leaves two rows of 5. An AK, or a medkit
                // of 1 to 1.5, gives two rows of 1. ApplyUnstackable merges the AKs into one row
                // of 4. A blueprint chance of 1 gives two blueprint rows of 1.
                var weighted = new ItemAmountWeighted(shortname) { MinAmount = min, MaxAmount = max, DontMultiply = dontMultiply, BlueprintChance = blueprintChance };
                var simple = new SimpleNPCLootProfile { LootMultiplier = 2, MinimumItems = 2, MaximumItems = 2, Items = new[] { weighted } };
                var advanced = new AdvancedNPCLootProfile { LootMultiplier = 2, LootSpawnSlots = new[] { new LootSpawnSlot { NumberToSpawn = 2, Probability = 1, LootDefinition = Category(weighted) } } };

                foreach (var profile in new BaseLootProfile[] { simple, advanced })
                {
                    Assert.Equal(expected, string.Join(" ", Roll(profile).Select(r => r.Amount + (r.IsBlueprint ? "bp" : ""))));
                }
            }
            finally
            {
                ItemPreviewWindow.ApplyUnstackable = false;
            }
        }

        [Fact]
        public void Slots_RollByProbabilityAndScrapComesLast()
        {
            var profile = new AdvancedCustomLootProfile
            {
                MinScrapAmount = 3, MaxScrapAmount = 3,
                LootSpawnSlots = new[]
                {
                    new LootSpawnSlot { NumberToSpawn = 3, Probability = 1, LootDefinition = Category(new ItemAmountRanged("rifle.ak")) },
                    new LootSpawnSlot { NumberToSpawn = 50, Probability = 0, LootDefinition = Category(new ItemAmountRanged("hatchet")) },
                    // A category with sub-spawns rolls one of them and not its own items.
                    new LootSpawnSlot { NumberToSpawn = 1, Probability = 1, LootDefinition = new LootSpawn { Items = new[] { new ItemAmountRanged("pickaxe") },
                        SubSpawn = new[] { new LootSpawn.Entry { Weight = 1, Category = Category(new ItemAmountRanged("smg.thompson")) } } } },
                },
            };

            // The probability-0 slot never spawns despite 50 tries. The certain slot spawns its
            // rifle three times, and scrap comes last with its fixed amount of 3.
            Assert.Equal("rifle.ak rifle.ak rifle.ak smg.thompson scrap:3", string.Join(" ", Roll(profile).Select(r => r.Shortname == "scrap" ? "scrap:" + r.Amount : r.Shortname)));
            // With both scrap bounds at 0, no scrap row is added.
            profile.MaxScrapAmount = profile.MinScrapAmount = 0;
            Assert.DoesNotContain(Roll(profile), r => r.Shortname == "scrap");
        }
    }
}
