using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text;
using System.Text.Encodings.Web;
using TorvoNex.Core.Services;
using TorvoNex.Seafight.Enums;
using TorvoNex.Seafight.Stubs;

namespace TorvoNex.Seafight.Managers;

/// <summary>
/// Manages dynamic translation loading from game files
/// </summary>
public class TranslationManager
{
	public const string CHARACTER_NAME_PREFIX = "seafight.npcnames.CharacterName.";

	public string Name => "SF";

	/// <summary>
	/// This is the live table, not a copy. Writes through it affect every lookup at once, but
	/// cached item names are not refreshed until InvalidateCache runs.
	/// </summary>
	public ConcurrentDictionary<string, string> Translations => _translations;

	// Cache for resolved item names
	private readonly ConcurrentDictionary<(InventoryItemTypes, int), string> _itemTranslationCache = new();

	private readonly ConcurrentDictionary<string, string> _translations = new();

	// Regex patterns for translation parameter resolution
	private static readonly Regex _referenceRegex = new Regex(@"\{%@([^%]+)%\}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
	/// <summary>
	/// \d+ is greedy, so "%12" is parameter 12, never parameter 1 followed by "2". "%@" never
	/// matches here because '@' is not a digit.
	/// </summary>
	private static readonly Regex _paramRegex = new Regex(@"%(\d+)", RegexOptions.Compiled);

	public TranslationManager()
	{
	}

	public TranslationManager(Clients.Client client)
	{
	}

	/// <summary>
	/// Format a resource ID with values as translation text
	/// Looks up the resource ID in translations, substitutes %1, %2, etc. with the values
	/// Example: FormatResourceId("seafight.quests.informer", ["4388041"]) returns "Informer : 4388041"
	/// </summary>
	public string FormatResourceId(ResourceIdStub stub)
	{
		if (stub == null) return string.Empty;
		return FormatResourceId(stub.resourceId, stub.values);
	}

	/// <summary>
	/// Format a resource ID with values as translation text
	/// Looks up the resource ID in translations, substitutes %1, %2, etc. with the values
	/// Example: FormatResourceId("seafight.quests.informer", ["4388041"]) returns "Informer : 4388041"
	/// </summary>
	public string FormatResourceId(string resourceId, string[] values)
	{
		// With no id, only the values are shown, resolved and joined by ", ". Null or empty values
		// give "".
		if (string.IsNullOrWhiteSpace(resourceId)) return values?.Length > 0 ? string.Join(", ", values.Select(ResolveValue)) : string.Empty;

		string template;
		bool found;
		found = Translations.TryGetValue(resourceId, out template) && !string.IsNullOrWhiteSpace(template);

		// Dotted alias lookup: resource IDs from the wire may use '!' where the
		// translations.json keys use '.'. Try the dotted form with and without the prefix.
		string[] parts;
		// The '!' is swapped for '.' and tried first with "seafight." added when it is missing,
		// then without the prefix. Example: "quests!informer" tries "seafight.quests.informer",
		// then "quests.informer". When the id already starts with "seafight.", both tries use the
		// same key.
		if (!found && resourceId.Contains('!'))
		{
			var dotted = resourceId.Replace('!', '.');
			if (!dotted.StartsWith("seafight.", StringComparison.OrdinalIgnoreCase))
				dotted = "seafight." + dotted;
			if (Translations.TryGetValue(dotted, out var dottedTemplate) && !string.IsNullOrWhiteSpace(dottedTemplate))
			{
				template = dottedTemplate;
				found = true;
			}
			else
			{
				var bangResource = resourceId.Replace('!', '.');
				if (Translations.TryGetValue(bangResource, out var swappedTemplate) && !string.IsNullOrWhiteSpace(swappedTemplate))
				{
					template = swappedTemplate;
					found = true;
				}
			}
		}
		// An unknown id becomes its own template, so any %N inside the id is still substituted.
		if (!found) template = resourceId;

		// Apply values to template
		parts = values ?? Array.Empty<string>();
		// Each value goes through ResolveValue, so a value that is itself a key is replaced by its
		// text. This includes plain numbers: "4388041" becomes the text of "4388041" or
		// "seafight.4388041" when either key exists.
		string[] formattedParts = parts.Select(ResolveValue).ToArray();

		// Replace %1, %2, etc. with the resolved values, then resolve references
		if (_paramRegex.IsMatch(template))
		{
			// Substitution runs before reference resolution, so a {%@key%} in the template or in a
			// supplied value is resolved afterwards, in one pass. %0, numbers beyond the value
			// count, and numbers too large for int stay as written. Example: "Informer : %1" with
			// ["4388041"] gives "Informer : 4388041", while "%3" with two values stays "%3".
			string result = _paramRegex.Replace(template, match =>
			{
				if (int.TryParse(match.Groups[1].Value, out int number))
				{
					int index = number - 1;
					if (index >= 0 && index < formattedParts.Length)
						return formattedParts[index];
				}

				return match.Value; // Keep original if no value for this parameter
			});

			return ResolveReferences(result);
		}

		// If no translation found, show format: resourceId (value1, value2, value3)
		if (!found && formattedParts.Length > 0)
			return resourceId + " (" + string.Join(", ", formattedParts) + ")";

		// Reached when a template was found with no %N, or when the id is unknown and there are no
		// values. In the second case the id comes back unchanged apart from resolved references.
		return ResolveReferences(template);
	}

	/// <summary>
	/// Resolve a single value - if it looks like a resource ID (has ! or dots), look it up in translations
	/// Otherwise return the value as-is
	/// </summary>
	public string ResolveValue(string value)
	{
		// Null or empty input gives "" rather than null. Lookup order: the '!' form with the
		// prefix, then without it, then the value as-is, then with "seafight." added, and finally
		// the raw value. The first non-blank hit is used.
		if (string.IsNullOrEmpty(value))
			return string.Empty;

		// Check if this is a compound key with ! separator: collection!attr
		if (value.Contains('!'))
		{
			var dottedKey = value.Replace('!', '.');
			if (!dottedKey.StartsWith("seafight.", StringComparison.OrdinalIgnoreCase))
				dottedKey = "seafight." + dottedKey;

			if (Translations.TryGetValue(dottedKey, out string text) && !string.IsNullOrWhiteSpace(text))
				return ResolveReferences(text);

			// Try the dotted form without the prefix.
			var bangKey = value.Replace('!', '.');
			if (Translations.TryGetValue(bangKey, out text) && !string.IsNullOrWhiteSpace(text))
				return ResolveReferences(text);
		}

		// Check if it's a translation key — try as-is, then with seafight. prefix
		if (Translations.TryGetValue(value, out string translation) && !string.IsNullOrWhiteSpace(translation))
			return ResolveReferences(translation);
		if (!value.StartsWith("seafight.", StringComparison.OrdinalIgnoreCase) &&
			Translations.TryGetValue("seafight." + value, out string prefixed) && !string.IsNullOrWhiteSpace(prefixed))
			return ResolveReferences(prefixed);

		// Otherwise return value as-is
		return ResolveReferences(value);
	}

	/// <summary>
	/// Resolve the %@identifier references within a text in a single pass.
	/// References that have no translation are kept as they are.
	/// </summary>
	public string ResolveReferences(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;

		if (!text.Contains("%@", StringComparison.OrdinalIgnoreCase))
			return text;

		// Text pulled in by a reference is not scanned again, so nested references stay unless
		// ResolveReferences() has already flattened the table. A reference whose target is missing
		// or empty keeps its placeholder.
		return _referenceRegex.Replace(text, match =>
		{
			string refKey = match.Groups[1].Value;
			if (Translations.TryGetValue(refKey, out string resolved) && !string.IsNullOrEmpty(resolved))
				return resolved;

			return match.Value;
		});
	}

	/// <summary>
	/// Post-process: resolve any %@ references in all loaded translations.
	/// This fixes cases where translations were loaded as empty because they contained %@ references.
	/// </summary>
	public void ResolveReferences()
	{
		// Multi-pass cascade: references can nest (e.g. A → B → C → D). Loop until no
		// further replacements happen, capped at 5 iterations to guard against cycles.
		var keys = Translations
			.Where(kv => !string.IsNullOrEmpty(kv.Value) && kv.Value.Contains("%@", StringComparison.OrdinalIgnoreCase))
			.Select(kv => kv.Key)
			.ToList();

		// The key list is a snapshot of the entries that held "%@" at the start, and entries that
		// gain a reference later are not revisited. With no such entries the cache is still
		// cleared, so callers always get a fresh item cache after this call.
		if (keys.Count == 0)
		{
			InvalidateCache();
			return;
		}

		const int maxPasses = 5;
		// Each pass replaces one level of nesting. Values rewritten earlier in a pass are already
		// visible to later keys in that same pass, so a chain can collapse faster than one level
		// per pass. Chains deeper than the cap, and cycles, keep their remaining placeholders
		// after the fifth pass.
		for (int pass = 0; pass < maxPasses; pass++)
		{
			bool changed = false;
			foreach (var key in keys)
			{
				// An entry removed or emptied since the snapshot is skipped.
				if (!Translations.TryGetValue(key, out var value) || string.IsNullOrEmpty(value))
					continue;
				if (!value.Contains("%@", StringComparison.OrdinalIgnoreCase)) continue;

				var resolved = _referenceRegex.Replace(value, match =>
				{
					var refKey = match.Groups[1].Value;
					return Translations.TryGetValue(refKey, out var refVal) && !string.IsNullOrEmpty(refVal)
						? refVal
						: match.Value;
				});
				if (resolved != value)
				{
					Translations[key] = resolved;
					changed = true;
				}
			}
			if (!changed) break;
		}

		// Cached item names were built from the unresolved text and would otherwise keep their
		// placeholders.
		InvalidateCache();
	}

	/// <summary>
	/// Invalidate the item translation cache (call after loading updated JSON).
	/// </summary>
	public void InvalidateCache()
	{
		_itemTranslationCache.Clear();
	}

	/// <summary>
	/// Save translations to file with optional language code
	/// </summary>
	public void SaveToFile(string language = "tr", string cultureInfoName = "tr_TR")
	{
		// The method returns before the file is written. The table is read when the task runs, and
		// any failure is swallowed without a message.
		_ = System.Threading.Tasks.Task.Run(SaveToFileAsync);

		void SaveToFileAsync()
		{
			try
			{
				// Save dictionary to file - create Translations directory if it doesn't exist
				string translationsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Translations");
				if (!Directory.Exists(translationsDir))
					Directory.CreateDirectory(translationsDir);

				// Build filename with culture info if provided (e.g., translations-tr-TR.json)
				string fileName = !string.IsNullOrWhiteSpace(cultureInfoName)
					? $"translations-{language}-{cultureInfoName}.json"
					: $"translations-{language}.json";
				// Example: the defaults give "translations-tr-tr_TR.json", because the culture
				// name is used exactly as passed, underscore included. A blank culture gives
				// "translations-tr.json".
				string filePath = Path.Combine(translationsDir, fileName);

				// Sorting by key makes repeated saves of the same table produce the same file.
				var sortedTranslations = Translations.OrderBy(kvp => kvp.Key).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
				var options = new JsonSerializerOptions
				{
					WriteIndented = true,
					Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping // Preserve Unicode characters (Turkish, etc.)
				};
				string json = JsonSerializer.Serialize(sortedTranslations, options);
				ConfigFile.WriteAllText(filePath, json, Encoding.UTF8);
				AppConsole.Ok($"Saved {sortedTranslations.Count} translations to: {filePath}", nameof(TranslationManager));
			}
			catch (Exception)
			{
			}
		}
	}

	/// <summary>
	/// Get translation for a specific key
	/// </summary>
	public string GetString(string key, string fallback = "")
	{
		// Blank values count as missing, so fallback is returned for them too.
		if (Translations.TryGetValue(key, out string value) && !string.IsNullOrWhiteSpace(value))
		{
			return value;
		}
		return fallback;
	}

	/// <summary>
	/// Get translated category group name from seafight.inventory.group.{Type}
	/// Falls back to enum ToString if translation not found
	/// </summary>
	public string GetCategoryGroupTranslation(InventoryItemTypes categoryType)
	{
		string key = categoryType switch
		{
			InventoryItemTypes.BONUSMAPS => "seafight.inventory.group.BONUSMAPS",
			InventoryItemTypes.BALLS => "seafight.inventory.group.BALLS",
			InventoryItemTypes.BADGES => "seafight.inventory.group.BADGES",
			InventoryItemTypes.BOOSTER => "seafight.inventory.group.BOOSTER",
			InventoryItemTypes.TROPHY => "seafight.inventory.group.TROPHY",
			InventoryItemTypes.SKILLPOINTS => "seafight.inventory.group.SKILLPOINTS",
			InventoryItemTypes.TORPEDOES => "seafight.inventory.group.TORPEDOES",
			InventoryItemTypes.QUESTITEMS => "seafight.inventory.group.QUESTITEMS",
			InventoryItemTypes.PROPELLERS => "seafight.inventory.group.PROPELLERS",
			InventoryItemTypes.POINTS => "seafight.inventory.group.POINTS",
			InventoryItemTypes.NONPERISHABLE => "seafight.inventory.group.NONPERISHABLE",
			InventoryItemTypes.GEMS => "seafight.inventory.group.GEMS",
			InventoryItemTypes.CRAFTCOMPONENTS => "seafight.inventory.group.CRAFTCOMPONENTS",
			InventoryItemTypes.CRAFTRECIPES => "seafight.inventory.group.CRAFTRECIPES",
			_ => null
		};

		// Explicit keys are tried first, then "seafight.group.{enum}", then the enum name.
		// Categories not listed above only reach the last two.
		if (key != null && Translations.TryGetValue(key, out string translation) && !string.IsNullOrWhiteSpace(translation))
		{
			return translation;
		}

		// Fallback to seafight.group.{TypeName}
		string typeName = $"seafight.group.{categoryType}";
		if (Translations.TryGetValue(typeName, out string fallbackTranslation) && !string.IsNullOrWhiteSpace(fallbackTranslation))
		{
			return fallbackTranslation;
		}

		return categoryType.ToString();
	}

	/// <summary>
	/// Get translated quest item name. Quest items are looked up by their id-level key
	/// first; anything else goes through the normal item lookup.
	/// </summary>
	public string GetQuestItemTranslation(InventoryItemTypes categoryType, int itemId)
	{
		var key = $"seafight.inventory.item.{itemId}";
		// Only quest items take this shortcut. Its result is not cached and has the same "name
		// (#id)" shape as GetItemTranslation.
		if (categoryType == InventoryItemTypes.QUESTITEMS
			&& Translations.TryGetValue(key, out var questItemName) && !string.IsNullOrWhiteSpace(questItemName))
			return $"{ResolveValue(key)} (#{itemId})";

		// No quest-item translation; route through the normal item lookup.
		return GetItemTranslation(categoryType, itemId);
	}

	/// <summary>
	/// Get translated item name from any category
	/// Checks the group-qualified and id-level item keys
	/// </summary>
	public string GetItemTranslation(InventoryItemTypes categoryType, int itemId)
	{
		// Check cache first
		if (_itemTranslationCache.TryGetValue((categoryType, itemId), out var cached))
			return cached;

		// Misses are cached too, as "#{id}", so a translation added later for that item shows only
		// after InvalidateCache. Two threads may compute the same entry at once; both produce the
		// same text and the last write stands.
		string result = ResolveItemName(categoryType, itemId);
		_itemTranslationCache[(categoryType, itemId)] = result;
		return result;
	}



	/// <summary>
	/// Get translated ammunition name
	/// </summary>
	public string GetAmmunitionTranslation (int ammunitionId)
	{
		// 1) Canonical item-level translation.
		var canonical = GetItemTranslation(InventoryItemTypes.BALLS, ammunitionId);
		// GetItemTranslation returns "name (#id)" on a hit and "#id" on a miss, so the '#' test
		// rejects misses. The fallbacks below return the bare name without the id suffix.
		if (!string.IsNullOrWhiteSpace(canonical) && canonical != ammunitionId.ToString() && !canonical.StartsWith("#"))
			return canonical;

		// 2) Actioneer translation (seafight.actions.actioneer.{N})
		if (Translations.TryGetValue($"seafight.actions.actioneer.{ammunitionId}", out var actioneer) && !string.IsNullOrWhiteSpace(actioneer))
			return actioneer;

		// 3) Known FE key seafight.ammunition.{N} as a translated human name.
		if (Translations.TryGetValue($"seafight.ammunition.{ammunitionId}", out var withPrefix) && !string.IsNullOrWhiteSpace(withPrefix))
			return withPrefix;

		// 4) Default: Ammunition #{id}
		return $"Ammunition #{ammunitionId}";
	}

	/// <summary>
	/// Get translated harpoon name
	/// </summary>
	public string GetHarpoonTranslation (int harpoonId)
	{
		var canonical = GetItemTranslation(InventoryItemTypes.HARPOONS, harpoonId);
		if (!string.IsNullOrWhiteSpace(canonical) && canonical != harpoonId.ToString() && !canonical.StartsWith("#"))
			return canonical;

		if (Translations.TryGetValue($"seafight.inventory.items.harpoons.{harpoonId}", out var withPrefix) && !string.IsNullOrWhiteSpace(withPrefix))
			return withPrefix;

		return $"Harpoon #{harpoonId}";
	}

	/// <summary>
	/// Get translated NPC name (name only, no ID or level suffix).
	/// </summary>
	public string GetNpcTranslation(int npcTypeId)
	{
		var canonicalKey = $"seafight.npcs.{npcTypeId}";
		if (Translations.TryGetValue(canonicalKey, out var canonicalTranslation) && !string.IsNullOrWhiteSpace(canonicalTranslation))
			return canonicalTranslation;

		return $"NPC #{npcTypeId}";
	}

	/// <summary>
	/// Get translated Monster name (name only, no ID or level suffix).
	/// </summary>
	public string GetMonsterTranslation(int monsterTypeId, int entityId = 0)
	{
		// Entity ids share the "seafight.monsters." keys with type ids and win over them. An
		// entity id of zero or less skips this lookup.
		if (entityId > 0)
		{
			var entityKey = $"seafight.monsters.{entityId}";
			if (Translations.TryGetValue(entityKey, out var entityTranslation) && !string.IsNullOrWhiteSpace(entityTranslation))
				return entityTranslation;
		}

		var monsterKey = $"seafight.monsters.{monsterTypeId}";
		if (Translations.TryGetValue(monsterKey, out var monsterTranslation) && !string.IsNullOrWhiteSpace(monsterTranslation))
			return monsterTranslation;

		return $"Monster #{monsterTypeId}";
	}

	/// <summary>
	/// Get translated bonus box type text (prize type label).
	/// Returns null when no translation exists.
	/// </summary>
	public string GetBoxTypeTranslation(int boxTypeId)
	{
		// The null lets callers decide what to show.
		if (Translations.TryGetValue($"seafight.boxes.boxtype.{boxTypeId}", out var translated) && !string.IsNullOrWhiteSpace(translated))
			return translated;

		return null;
	}

	/// <summary>
	/// Get translated bonus box type text from the BoxTypes enum value.
	/// </summary>
	public string GetBoxTypeTranslation(BoxTypes boxType)
	{
		return GetBoxTypeTranslation((int)boxType);
	}



	/// <summary>
	/// Get AMS attribute name
	/// </summary>
	public string GetAmsAttributeTranslation(AmsAttributeTypes attribute)
	{
		return attribute.ToFriendlyName(Translations);
	}

	/// <summary>
	/// Get translated captain map name
	/// </summary>
	public string GetCaptainMapTranslation(int mapId)
	{
		// This is the same "seafight.{id}" key that ResolveValue tries for a plain number, so map
		// ids passed as format values resolve to the same name.
		var canonicalKey = $"seafight.{mapId}";
		if (Translations.TryGetValue(canonicalKey, out var canonicalTranslation) && !string.IsNullOrWhiteSpace(canonicalTranslation))
			return canonicalTranslation;

		return $"Map #{mapId}";
	}

	public string GetRaidMapTranslation(int mapId)
	{
		var canonicalKey = $"seafight.{mapId}";
		if (Translations.TryGetValue(canonicalKey, out var canonicalTranslation) && !string.IsNullOrWhiteSpace(canonicalTranslation))
			return canonicalTranslation;

		// Without a translation, the raid map definition's name is used before the numeric
		// fallback.
		return TorvoNex.Seafight.Data.WorldMapDefinitions.GetRaidMap(mapId)?.Name ?? $"Raid Map #{mapId}";
	}

	public string GetBonusMapTranslation(int bonusMapId)
	{
		// Captain-map name first, fallback to seafight.{id}.
		var withPrefixKey = $"seafight.captain-map.name.{bonusMapId}";
		if (Translations.TryGetValue(withPrefixKey, out var withPrefixTranslation) && !string.IsNullOrWhiteSpace(withPrefixTranslation))
			return withPrefixTranslation;

		var canonicalKey = $"seafight.{bonusMapId}";
		if (Translations.TryGetValue(canonicalKey, out var canonicalTranslation) && !string.IsNullOrWhiteSpace(canonicalTranslation))
			return canonicalTranslation;

		return $"Bonus Map #{bonusMapId}";
	}

	/// <summary>
	/// Get translated captain quest name, or "Quest #123" when not translated
	/// </summary>
	public string GetCaptainQuestTranslation(int questId)
	{
		var key = $"seafight.quests.{questId}.name";
		if (Translations.TryGetValue(key, out var translation) && !string.IsNullOrWhiteSpace(translation))
			return translation;

		return $"Quest #{questId}";
	}

	/// <summary>
	/// Get translated captain mission name using perk types or core name ID.
	/// Format: captain-mission.perk.{perk} or captain-mission.perk.{coreNameId}
	/// </summary>
	public string GetCaptainMissionTranslation(IEnumerable<CaptainPerkTypes> perks, int coreNameId, long missionId)
	{
		// Try to get mission name from perks first (captain-mission.perk.{perk})
		if (perks != null)
		{
			// Invalid perks are dropped, and an untranslated perk adds its enum name. So any valid
			// perk yields a name, and the core-name fallback runs only when no valid perk is
			// given. Example: perks translated "Swift" and "Hunter" give "Swift Hunter".
			var validPerks = perks.Where(p => p != CaptainPerkTypes.Invalid).ToList();
			if (validPerks.Count > 0)
			{
				// Join the translations of all perks
				var perkNames = new List<string>();
				foreach (var perk in validPerks)
				{
					var perkKey = $"captain-mission.perk.{perk}";
					if (Translations.TryGetValue(perkKey, out var perkName) && !string.IsNullOrWhiteSpace(perkName))
					{
						perkNames.Add(perkName);
					}
					else
					{
						perkNames.Add(perk.ToString());
					}
				}

				if (perkNames.Count > 0)
				{
					return string.Join(" ", perkNames);
				}
			}
		}

		// Fall back to core name id
		if (coreNameId > 0)
		{
			// Core name ids share the "captain-mission.perk." keys with perks, without a
			// "seafight." prefix. An id of zero or less goes straight to "Mission #{missionId}".
			var coreNameKey = $"captain-mission.perk.{coreNameId}";
			if (Translations.TryGetValue(coreNameKey, out var coreName) && !string.IsNullOrWhiteSpace(coreName))
			{
				return coreName;
			}
		}

		return $"Mission #{missionId}";
	}

	/// <summary>
	/// Get translated captain name.
	/// Format: "FirstName MiddleName LastName"
	/// </summary>
	public string GetCaptainNameTranslation(AutomatedCaptainInfoStub captain)
	{
		if (captain == null)
		{
			return "(Captain)";
		}

		// Try to get first name from gender and captain.name
		var firstNameKey = $"seafight.CaptainNames.name.{captain.gender}{CHARACTER_NAME_PREFIX}{captain.name}";
		// The key above is the gender followed directly by CHARACTER_NAME_PREFIX and the name,
		// with no separator. Example: gender G and name N give
		// "seafight.CaptainNames.name.Gseafight.npcnames.CharacterName.N".
		var firstName = "";
		if (Translations.TryGetValue(firstNameKey, out var firstNameText) && !string.IsNullOrWhiteSpace(firstNameText))
		{
			firstName = firstNameText.Trim();
		}

		// Get last name from baseType (CaptainNames translation "seafight.CaptainNames.lastName.{baseType}")
		var lastNameKey = $"seafight.CaptainNames.lastName.{captain.baseType}";
		var lastName = "";
		if (Translations.TryGetValue(lastNameKey, out var lastNameText) && !string.IsNullOrWhiteSpace(lastNameText))
		{
			lastName = lastNameText.Trim();
		}

		// Combine: "FirstName MiddleName LastName"
		var nameParts = new List<string>();
		if (!string.IsNullOrEmpty(firstName))
		{
			nameParts.Add(firstName);
		}

		if (!string.IsNullOrEmpty(captain.middleName))
		{
			nameParts.Add(captain.middleName.Trim());
		}

		if (!string.IsNullOrEmpty(lastName))
		{
			nameParts.Add(lastName);
		}

		if (nameParts.Count > 0)
		{
			return string.Join(" ", nameParts);
		}

		// Reached only when no name part resolved: the raw name is used, then the id.
		if (!string.IsNullOrWhiteSpace(captain.name))
		{
			return captain.name;
		}

		// Final fallback
		return $"Captain #{captain.captainId}";
	}

	/// <summary>
	/// Get captain rarity translation (Common, Rare, Epic, Legendary, Mythic)
	/// </summary>
	public string GetCaptainRarityTranslation(int rarity)
	{
		// For 1 to 5 this returns the translation key, not its text, so callers look it up. Other
		// values come back as the number itself.
		return rarity switch
		{
			1 => "seafight.captainrarities.common",
			2 => "seafight.captainrarities.rare",
			3 => "seafight.captainrarities.epic",
			4 => "seafight.captainrarities.legendary",
			5 => "seafight.captainrarities.mythic",
			_ => rarity.ToString()
		};
	}



	/// <summary>
	/// Get translated automation tier name (Common, Rare, Epic, Legendary, Mythic)
	/// </summary>
	public string GetAutomationTier(int tier)
	{
		// Same mapping as GetCaptainRarityTranslation: keys, not text.
		return tier switch
		{
			1 => "seafight.captainrarities.common",
			2 => "seafight.captainrarities.rare",
			3 => "seafight.captainrarities.epic",
			4 => "seafight.captainrarities.legendary",
			5 => "seafight.captainrarities.mythic",
			_ => tier.ToString()
		};
	}

	/// <summary>
	/// Get distinct list of NPC names (for dropdowns where you just need name, not ID).
	/// </summary>
	/// <returns>Distinct list of NPC name translations, sorted alphabetically</returns>
	public List<string> GetNpcNameList()
	{
		// Distinct is case-sensitive here, so names that differ only in case both appear.
		return [.. GetNPCNames().Values.Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().OrderBy(n => n)];
	}

	/// <summary>
	/// Get distinct list of monster names.
	/// </summary>
	public List<string> GetMonsterNameList()
	{
		var names = new List<string>();
		foreach (var kvp in Translations)
		{
			// The duplicate check is a case-sensitive linear scan. The prefix match here is
			// ordinal and case-insensitive, unlike GetMonsterNames.
			if (kvp.Key.StartsWith("seafight.monsters.", StringComparison.OrdinalIgnoreCase)
				&& !string.IsNullOrWhiteSpace(kvp.Value)
				&& !names.Contains(kvp.Value))
			{
				names.Add(kvp.Value);
			}
		}
		return [.. names.OrderBy(n => n)];
	}

	/// <summary>
	/// Get dictionary of translation key -> display name for NPCs.
	/// </summary>
	/// <param name="predicate">Optional predicate to filter entries</param>
	/// <returns>Dictionary with translation key -> display name</returns>
	public Dictionary<string, string> GetNPCNames(Func<string, string, bool> predicate = null)
	{
		// Every key under the prefix is included, numeric or not, and StartsWith without a
		// comparison is culture-sensitive.
		var entries = Translations.Where(kvp => kvp.Key.StartsWith("seafight.npcs."));
		if (predicate != null)
			entries = entries.Where(kvp => predicate(kvp.Key, kvp.Value));

		return entries.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	/// <summary>
	/// Get dictionary of numeric NPC ID -> name for quest-giver NPCs. When floating
	/// quest translations exist, only NPCs whose name appears there are kept;
	/// the numeric id is the suffix of the translation key.
	/// </summary>
	public Dictionary<int, string> GetQuestGiverNpcs()
	{
		var floatingNameSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var kvp in Translations)
		{
			// With no floating-quest entries the filter below is off, and every numeric NPC is
			// kept.
			if (kvp.Key.StartsWith("seafight.quests.floating.", StringComparison.OrdinalIgnoreCase)
				&& !string.IsNullOrWhiteSpace(kvp.Value))
			{
				floatingNameSet.Add(kvp.Value.Trim());
			}
		}

		var result = new Dictionary<int, string>();
		foreach (var kvp in Translations)
		{
			// int.TryParse accepts forms such as "007" and "+7", so different keys can give the
			// same id. The one enumerated last wins in result[id].
			if (kvp.Key.StartsWith("seafight.npcs.", StringComparison.OrdinalIgnoreCase)
				&& int.TryParse(kvp.Key.Substring("seafight.npcs.".Length), out var id)
				&& !string.IsNullOrWhiteSpace(kvp.Value))
			{
				var name = kvp.Value.Trim();
				if (floatingNameSet.Count == 0 || floatingNameSet.Contains(name))
				{
					result[id] = name;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Get distinct quest-giver NPC names.
	/// </summary>
	public IReadOnlyList<string> GetDistinctQuestGiverNames()
		=> GetQuestGiverNpcs().Values
			.Where(n => !string.IsNullOrWhiteSpace(n))
			.Select(n => n.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.OrderBy(n => n)
			.ToArray();

	/// <summary>
	/// Get a map of NPC name (display) -> list of numeric IDs that translate to it.
	/// A single display name may correspond to multiple NPCs.
	/// </summary>
	public Dictionary<string, List<int>> GetNpcIdsGroupedByName()
	{
		// Names are grouped case-insensitively, and the first casing met becomes the key. Example:
		// "Kraken" (id 3) and "kraken" (id 9) give one entry holding [3, 9].
		var result = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
		foreach (var kvp in Translations)
		{
			if (kvp.Key.StartsWith("seafight.npcs.", StringComparison.OrdinalIgnoreCase)
				&& int.TryParse(kvp.Key.Substring("seafight.npcs.".Length), out var id)
				&& !string.IsNullOrWhiteSpace(kvp.Value))
			{
				var name = kvp.Value.Trim();
				if (!result.TryGetValue(name, out var list))
				{
					list = [];
					result[name] = list;
				}
				if (!list.Contains(id))
				{
					list.Add(id);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Like <see cref="GetNpcIdsGroupedByName"/>, but drops names that also appear in
	/// <c>seafight.quests.floating.*</c> translations.
	/// </summary>
	public Dictionary<string, List<int>> GetNpcIdsGroupedByNameWithoutCharacters()
	{
		var characterNameSet = new HashSet<string>(
			Translations
				.Where(kvp => kvp.Key.StartsWith("seafight.quests.floating.", StringComparison.OrdinalIgnoreCase)
					&& !string.IsNullOrWhiteSpace(kvp.Value))
				.Select(kvp => kvp.Value.Trim()),
			StringComparer.OrdinalIgnoreCase);

		// This drops exactly the names that GetQuestGiverNpcs keeps when floating entries exist.
		return GetNpcIdsGroupedByName()
			.Where(kvp => !characterNameSet.Contains(kvp.Key))
			.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Reverse lookup: resolve the NPC IDs whose display name matches
	/// <paramref name="npcName"/> (case-insensitive, exact first, then substring fallback).
	/// Returns an empty array when no match is found.
	/// </summary>
	public IReadOnlyList<int> GetNpcIdsByName(string npcName)
	{
		if (string.IsNullOrWhiteSpace(npcName))
		{
			return Array.Empty<int>();
		}

		var target = npcName.Trim();
		var map = GetNpcIdsGroupedByName();

		if (map.TryGetValue(target, out var exact))
		{
			// The list from the map is returned directly, but the map is rebuilt on every call, so
			// changing the list does not touch the table.
			return exact;
		}

		// Matching works in both directions: "Kraken" finds "Great Kraken", and "Great Kraken"
		// finds "Kraken". With several partial matches, the first in enumeration order wins.
		var fuzzy = map.FirstOrDefault(kvp =>
			kvp.Key.Contains(target, StringComparison.OrdinalIgnoreCase)
			|| target.Contains(kvp.Key, StringComparison.OrdinalIgnoreCase));

		// When nothing matched, the default pair has a null Value.
		return fuzzy.Value ?? (IReadOnlyList<int>)Array.Empty<int>();
	}

	/// <summary>
	/// Get dictionary of translation key -> display name for monsters
	/// </summary>
	public Dictionary<string, string> GetMonsterNames(Func<string, string, bool> predicate = null)
	{
		var entries = Translations.Where(kvp => kvp.Key.StartsWith("seafight.monsters."));
		if (predicate != null)
			entries = entries.Where(kvp => predicate(kvp.Key, kvp.Value));

		return entries.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	/// <summary>
	/// Get ammunition names with optional predicate filtering.
	/// Reads only explicit ammunition translation keys, if present.
	/// </summary>
	public Dictionary<string, string> GetAmmunitionNames(Func<string, string, bool> predicate = null)
	{
		var entries = Translations.Where(kvp =>
			kvp.Key.StartsWith("seafight.actions.actioneer."));

		if (predicate != null)
			entries = entries.Where(kvp => predicate(kvp.Key, kvp.Value));

		return entries.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	/// <summary>
	/// Get harpoon names with optional predicate filtering.
	/// Reads only explicit harpoon translation keys, if present.
	/// </summary>
	public Dictionary<string, string> GetHarpoonNames(Func<string, string, bool> predicate = null)
	{
		var entries = Translations.Where(kvp =>
			kvp.Key.StartsWith("seafight.inventory.items.harpoons."));

		if (predicate != null)
			entries = entries.Where(kvp => predicate(kvp.Key, kvp.Value));

		return entries.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
	}

	/// <summary>
	/// Resolve an item name by trying the category's group names against the known
	/// key layouts, then a suffix search over all keys. The result carries the item id;
	/// unmapped items come back as "#{id}".
	/// </summary>
	private string ResolveItemName(InventoryItemTypes categoryType, int itemId)
	{
		// Unlisted categories use their enum name as the only group.
		string[] groupNames = categoryType switch
		{
			InventoryItemTypes.CREW or InventoryItemTypes.PIRATES => new[] { "crew", "crew item" },
			InventoryItemTypes.CANNONS => new[] { "cannons", "cannon" },
			InventoryItemTypes.CURRENCY => new[] { "currency" },
			InventoryItemTypes.CRAFTCOMPONENTS => new[] { "crafting component" },
			InventoryItemTypes.CRAFTRECIPES => new[] { "crafting recipe" },
			InventoryItemTypes.BALLS => new[] { "ammunition", "ammunition!" },
			InventoryItemTypes.ACTIONITEMS => new[] { "action item", "action item in advsims", "ammunition" },
			InventoryItemTypes.HARPOONS => new[] { "harpoons", "ammunition" },
			InventoryItemTypes.TORPEDOES => new[] { "torpedoes", "ammunition" },
			InventoryItemTypes.PETS => new[] { "pets", "pet", "captain pet" },
			InventoryItemTypes.SAILS => new[] { "sails" },
			InventoryItemTypes.GEMS => new[] { "gems" },
			InventoryItemTypes.QUESTITEMS => new[] { "quest items", "quest item" },
			InventoryItemTypes.BUFFS => new[] { "buffs", "buffer" },
			InventoryItemTypes.BOOSTER => new[] { "boosters" },
			InventoryItemTypes.PLAYERTITLES => new[] { "player titles", "player title" },
			InventoryItemTypes.SHIPDESIGNS => new[] { "ship designs", "ship design" },
			InventoryItemTypes.EXTENSIONS => new[] { "extensions", "extension" },
			InventoryItemTypes.GEMCRAFTINGMATERIALS => new[] { "gemcrafting material" },
			InventoryItemTypes.NONPERISHABLE => new[] { "non-perishable", "serial" },
			InventoryItemTypes.PRESET => new[] { "preset" },
			InventoryItemTypes.TROPHY => new[] { "trophies", "trophy" },
			InventoryItemTypes.SHOP_PACKAGES => new[] { "shop packages", "shop package" },
			InventoryItemTypes.SKILLPOINTS => new[] { "skill points" },
			InventoryItemTypes.TOKENS => new[] { "tokens" },
			InventoryItemTypes.POINTS => new[] { "points" },
			InventoryItemTypes.BONUSMAPS => new[] { "bonus maps", "captain map bag" },
			InventoryItemTypes.STATEPUZZLEPARTS => new[] { "STATEPUZZLEPARTS" },
			InventoryItemTypes.PROPELLERS => new[] { "propellers" },
			InventoryItemTypes.LAUNCHERS => new[] { "launchers" },
			InventoryItemTypes.CORES => new[] { "captain cores" },
			InventoryItemTypes.PREMIUM => new[] { "premium" },
			InventoryItemTypes.SUBSCRIPTION => new[] { "subscriptions" },
			InventoryItemTypes.BADGES => new[] { "flags", "badges" },
			_ => new[] { categoryType.ToString() }
		};

		// "seafight.inventory.item.{id}" and "{id}" do not depend on the group, so they are tried
		// during the first group and outrank the group-specific keys of later groups. Example: for
		// BALLS, "seafight.inventory.item.7" wins over "seafight.inventory.group.ammunition!.7".
		foreach (var group in groupNames)
		{
			string[] candidateKeys =
			{
				$"seafight.inventory.group.{group}.{itemId}",
				$"seafight.inventory.key.{group}.{itemId}",
				$"seafight.inventory.item.{itemId}",
				$"seafight.inventory.keyid.{group}.{itemId}",
				$"{group}.{itemId}",
				$"{group}-{itemId}",
				$"{itemId}"
			};

			foreach (var key in candidateKeys)
			{
				if (Translations.TryGetValue(key, out var trans) && !string.IsNullOrWhiteSpace(trans))
				{
					return $"{trans} (#{itemId})";
				}
			}
		}

		// Final heuristic search
		var dotSuffix = "." + itemId.ToString();
		// The separator in the suffix keeps id 5 from matching keys that end in "15". A key also
		// has to contain one of the group names. The first such key in table order wins, and a
		// blank value moves on to the next key.
		var dashSuffix = "-" + itemId.ToString();
		foreach (var kvp in Translations)
		{
			var key = kvp.Key;
			if (key.EndsWith(dotSuffix, StringComparison.Ordinal) || key.EndsWith(dashSuffix, StringComparison.Ordinal))
			{
				for (int i = 0; i < groupNames.Length; i++)
				{
					if (key.Contains(groupNames[i], StringComparison.OrdinalIgnoreCase)) // case-insensitive group name match
					{
						if (string.IsNullOrWhiteSpace(kvp.Value)) break;
						return $"{kvp.Value} (#{itemId})";
					}
				}
			}
		}

		// Callers detect this miss by its leading '#'.
		return $"#{itemId}";
	}
	#region Loading Translations

	/// <summary>
	/// Load saved translations from the most recent translations-*.json file.
	/// </summary>
	public static TranslationManager LoadSaved()
	{
		var tm = new TranslationManager();
		return tm.LoadNewest(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Translations")) ? tm : null;
	}

	/// <summary>
	/// Load the most recent translations-*.json file of a folder (a flat JSON object of key to
	/// text) into this table; false when there is none, it is empty or it can't be read.
	/// </summary>
	public bool LoadNewest(string translationsDir)
	{
		try
		{
			// The newest file by write time wins, whatever language its name carries, so the last
			// saved language is the one loaded next. A missing folder, no file, or empty content
			// returns false. Read or parse errors are logged and also return false.
			var fileInfo = Directory.Exists(translationsDir)
				? new DirectoryInfo(translationsDir).GetFiles("translations-*.json").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
				: null;
			if (fileInfo == null) return false;

			string json = ConfigFile.ReadAllText(fileInfo.FullName);
			var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
			if (dict == null || dict.Count == 0) return false;

			foreach (var (k, v) in dict)
			{
				// References are not resolved here, so callers that want flattened text call
				// ResolveReferences() afterwards. A JSON null value is stored as null, and the
				// lookups treat it as missing.
				Translations[k] = v;
			}
			return true;
		}
		catch (Exception ex)
		{
			AppConsole.Warn($"Translations klasoru okunamadi: {translationsDir} - {ex.Message}", nameof(TranslationManager));
			return false;
		}
	}
	#endregion
}
