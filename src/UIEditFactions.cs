/*
 * Edits the entries of GameConfig.factions in place. Every control's change handler writes
 * straight into the DataNode of the faction at mIndex, and Refresh reads that node back into the
 * controls. The prev and next buttons first save the text fields, then move mIndex and refresh
 * with mCallbacks off. All colour buttons share one picker: ShowColorPicker remembers what was
 * selected and wires a per-swatch onChange, and CloseColorPicker hides the picker, clears onChange
 * and restores the selection. Render listeners copy the swatch colours onto the preview materials
 * on every render. Done either sends the factions to the server or discards local edits.
 */
using UnityEngine;
using TNet;

/// <summary>
/// Window used to edit the properties of each faction.
/// </summary>

public class UIEditFactions : MonoBehaviour
{
	public UILabel		title;
	public UIInput		nameField;
	public UIInput		infoField;
	public UIPopupList	affinity;
	public UIPopupList	volley;
	public UIInput		requireTP;
	public UIInput		requireRep;
	public UIButton		mainColor;
	public UIButton		nameColor0;
	public UIButton		nameColor1;
	public UIButton		nameColor2;
	public UIButton		sailColor0;
	public UIButton		sailColor1;
	public UIButton		pennantColor0;
	public UIButton		pennantColor1;
	public UIButton		hullColor0;
	public UIButton		hullColor1;
	public UISlider		hullSlider;
	public UIButton		nextSymbol;
	public UIButton		prevSymbol;
	public UISlider		sailSlider;
	public UISlider		speedSlider;
	public UISlider		mobilitySlider;
	public UISlider		damageSlider;
	public UISlider		accuracySlider;
	public UISlider		diplomacySlider;
	public UIToggle		restrainToggle;
	public UIButton		prevButton;
	public UIButton		nextButton;
	public UIButton		doneButton;
	public UILabel		nameLabel;
	public UITexture	symbolTex;
	public UILabel		xpGainRate;
	public Renderer		sailRenderer;
	public Renderer		pennantRenderer;
	public Renderer		hullRenderer;
	public Renderer		towerRenderer;
	public UIColorPicker colorPicker;

	/// <summary>
	/// Each colour button has a child "BG" sprite. It shows the chosen colour and is what the
	/// preview render listeners read from, so the preview follows the picker without going through
	/// the DataNode.
	/// </summary>
	[System.NonSerialized] UISprite mMainColor;
	[System.NonSerialized] UISprite mNameColor0;
	[System.NonSerialized] UISprite mNameColor1;
	[System.NonSerialized] UISprite mNameColor2;
	[System.NonSerialized] UISprite mSailColor0;
	[System.NonSerialized] UISprite mSailColor1;
	[System.NonSerialized] UISprite mPennantColor0;
	[System.NonSerialized] UISprite mPennantColor1;
	[System.NonSerialized] UISprite mHullColor0;
	[System.NonSerialized] UISprite mHullColor1;
#pragma warning disable 0414
	/// <summary>
	/// Object that was selected before the picker opened; CloseColorPicker gives focus back to it.
	/// </summary>
	[System.NonSerialized] GameObject mPrev;
#pragma warning restore 0414
	/// <summary>
	/// Index of the faction being edited. Navigation clamps it to 1..factionCount-1, so the child
	/// at index 0 is never reached by the prev and next buttons.
	/// </summary>
	[System.NonSerialized] int mIndex = 1;
	/// <summary>
	/// The name and info submit handlers check this before writing, so they stay quiet while
	/// Refresh fills the fields.
	/// </summary>
	[System.NonSerialized] bool mCallbacks = true;

	/// <summary>
	/// Counts every faction child, including index 0. This is why the editable range and the
	/// title's total both use size - 1.
	/// </summary>
	int factionCount { get { return GameConfig.factions.children.size; } }

	/// <summary>
	/// Show the color picker, selecting the specified color.
	/// </summary>

	UIColorPicker ShowColorPicker (Color c)
	{
		// mPrev is only overwritten when it doesn't already hold the picker, so the picker is
		// never stored as the object to return to.
		if (mPrev != colorPicker.gameObject) mPrev = UICamera.selectedObject;
		colorPicker.Select(c);
		colorPicker.gameObject.SetActive(true);
		// Once the picker is selected, moving focus away raises onSelect with false, and the
		// handler below then closes it.
		UICamera.selectedObject = colorPicker.gameObject;

		// Both handlers are assigned with "=", so each call replaces them instead of stacking
		// more.
		UIEventListener.Get(colorPicker.gameObject).onSelect = delegate(GameObject go, bool sel)
		{
			if (!sel) CloseColorPicker();
		};

		UIEventListener.Get(colorPicker.gameObject).onPress = delegate(GameObject go, bool pressed)
		{
			// With a controller, releasing a press on the picker confirms and closes it. With a
			// mouse it stays open until it loses selection.
			if (!pressed && UICamera.currentScheme == UICamera.ControlScheme.Controller) CloseColorPicker();
		};
		return colorPicker;
	}

	/// <summary>
	/// Close the color picker.
	/// </summary>

	void CloseColorPicker ()
	{
		// When the picker is already hidden this does nothing, which lets prev, next and done call
		// it without checking first.
		if (colorPicker.gameObject.activeInHierarchy)
		{
			colorPicker.gameObject.SetActive(false);
			// Drops the swatch-specific handler, so later picker changes can't write into a
			// faction.
			colorPicker.onChange.Clear();

			if (mPrev != null)
			{
				UICamera.selectedObject = mPrev;
				mPrev = null;
			}
		}
	}

	void Awake ()
	{
		// Hide the color picker
		colorPicker.gameObject.SetActive(false);

		// Each colour button needs a child named "BG" with a UISprite. If one is missing,
		// FindChild returns null and Awake throws.
		mMainColor = mainColor.transform.FindChild("BG").GetComponent<UISprite>();
		mNameColor0 = nameColor0.transform.FindChild("BG").GetComponent<UISprite>();
		mNameColor1 = nameColor1.transform.FindChild("BG").GetComponent<UISprite>();
		mNameColor2 = nameColor2.transform.FindChild("BG").GetComponent<UISprite>();
		mSailColor0 = sailColor0.transform.FindChild("BG").GetComponent<UISprite>();
		mSailColor1 = sailColor1.transform.FindChild("BG").GetComponent<UISprite>();
		mSailColor1 = sailColor1.transform.FindChild("BG").GetComponent<UISprite>();
		mPennantColor0 = pennantColor0.transform.FindChild("BG").GetComponent<UISprite>();
		mPennantColor1 = pennantColor1.transform.FindChild("BG").GetComponent<UISprite>();
		mHullColor0 = hullColor0.transform.FindChild("BG").GetComponent<UISprite>();
		mHullColor1 = hullColor1.transform.FindChild("BG").GetComponent<UISprite>();

		// Renderer.material gives this renderer its own material instance, so the preview colours
		// don't touch the shared asset.
		OnRenderListener.Get(sailRenderer.gameObject).onRender = delegate (Renderer ren)
		{
			Material m = ren.material;
			m.SetColor("_Color", mSailColor0.color);
			m.SetColor("_Symbol", mSailColor1.color);
			m.SetTexture("_SymbolMap", symbolTex.mainTexture);
			// The sail's base texture is the "_Background" texture of the symbol preview's
			// material.
			m.mainTexture = symbolTex.material.GetTexture("_Background");
		};

		OnRenderListener.Get(hullRenderer.gameObject).onRender = delegate (Renderer ren)
		{
			Material m = ren.material;
			m.SetColor("_Color", mHullColor0.color);
			m.SetColor("_Secondary", mHullColor1.color);
		};

		OnRenderListener.Get(pennantRenderer.gameObject).onRender = delegate (Renderer ren)
		{
			Material m = ren.material;
			m.SetColor("_Pennant1", mPennantColor0.color);
			m.SetColor("_Pennant2", mPennantColor1.color);
		};

		// The tower preview is optional; the other three renderers are used without a null check.
		if (towerRenderer != null)
		{
			OnRenderListener.Get(towerRenderer.gameObject).onRender = delegate (Renderer ren)
			{
				ren.material.color = mMainColor.color;
			};
		}
	}

	/// <summary>
	/// Submit the text fields.
	/// </summary>

	void SaveText ()
	{
		// A cleared field holds an empty string, not null, so it is stored as "". Refresh treats
		// an empty value as unset and shows the default name instead.
		DataNode node = GameConfig.GetFaction(mIndex);

		if (nameField.value == null) node.RemoveChild("name");
		else node.SetChild("name", nameField.value);

		if (infoField.value == null) node.RemoveChild("info");
		else node.SetChild("info", infoField.value);
	}

	/// <summary>
	/// Hook up all events and register shared functions.
	/// </summary>

	void Start ()
	{
		EventDelegate.Set(doneButton.onClick, delegate()
		{
			CloseColorPicker();
			SaveText();
			// Admins send the whole factions node as a server option. Anyone else has their local
			// edits reset.
			if (TNManager.isAdmin) TNManager.SetServerOption(GameConfig.factions);
			else GameConfig.ResetFactionData();
		});

		EventDelegate.Set(prevButton.onClick, delegate()
		{
			// The picker is closed first so its handler is cleared, and the text is saved before
			// mIndex changes so it lands in the faction being left.
			CloseColorPicker();
			SaveText();
			mCallbacks = false;
			// With 5 faction children the range is 1..4: prev on 1 stays 1, and next on 4 stays 4.
			mIndex = Mathf.Clamp(mIndex - 1, 1, factionCount - 1);
			Refresh();
			mCallbacks = true;
		});

		EventDelegate.Set(nextButton.onClick, delegate()
		{
			CloseColorPicker();
			SaveText();
			mCallbacks = false;
			mIndex = Mathf.Clamp(mIndex + 1, 1, factionCount - 1);
			Refresh();
			mCallbacks = true;
		});

		EventDelegate.Add(nameField.onSubmit, delegate()
		{
			if (mCallbacks)
			{
				DataNode node = GameConfig.GetFaction(mIndex);

				if (nameField.value == null) node.RemoveChild("name");
				else node.SetChild("name", nameField.value);
			}
		});

		EventDelegate.Add(infoField.onSubmit, delegate()
		{
			if (mCallbacks)
			{
				DataNode node = GameConfig.GetFaction(mIndex);

				if (infoField.value == null) node.RemoveChild("info");
				else node.SetChild("info", infoField.value);
			}
		});

		EventDelegate.Set(mainColor.onClick, delegate()
		{
			// ShowColorPicker opens on the swatch's current colour. Each picker change then
			// updates the swatch and writes the faction key right away, not only when the picker
			// closes.
			EventDelegate.Set(ShowColorPicker(mMainColor.color).onChange, delegate()
			{
				mMainColor.color = colorPicker.value;
				Set("color", colorPicker.value);
			});
		});

		EventDelegate.Set(nameColor0.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mNameColor0.color).onChange, delegate()
			{
				mNameColor0.color = colorPicker.value;
				Set("name0", colorPicker.value);
				// The three name colours drive the name label's gradient top, gradient bottom and
				// effect colour, in that order.
				nameLabel.gradientTop = colorPicker.value;
			});
		});

		EventDelegate.Set(nameColor1.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mNameColor1.color).onChange, delegate()
			{
				mNameColor1.color = colorPicker.value;
				Set("name1", colorPicker.value);
				nameLabel.gradientBottom = colorPicker.value;
			});
		});

		EventDelegate.Set(nameColor2.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mNameColor2.color).onChange, delegate()
			{
				mNameColor2.color = colorPicker.value;
				Set("name2", colorPicker.value);
				nameLabel.effectColor = colorPicker.value;
			});
		});

		EventDelegate.Set(sailColor0.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mSailColor0.color).onChange, delegate()
			{
				mSailColor0.color = colorPicker.value;
				Set("sail0", colorPicker.value);
			});
		});

		EventDelegate.Set(sailColor1.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mSailColor1.color).onChange, delegate()
			{
				mSailColor1.color = colorPicker.value;
				Set("sail1", colorPicker.value);
			});
		});

		EventDelegate.Set(pennantColor0.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mPennantColor0.color).onChange, delegate()
			{
				mPennantColor0.color = colorPicker.value;
				Set("pennant0", colorPicker.value);
			});
		});

		EventDelegate.Set(pennantColor1.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mPennantColor1.color).onChange, delegate()
			{
				mPennantColor1.color = colorPicker.value;
				Set("pennant1", colorPicker.value);
			});
		});

		EventDelegate.Set(hullColor0.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mHullColor0.color).onChange, delegate()
			{
				mHullColor0.color = colorPicker.value;
				Set("hull0", colorPicker.value);
			});
		});

		EventDelegate.Set(hullColor1.onClick, delegate()
		{
			EventDelegate.Set(ShowColorPicker(mHullColor1.color).onChange, delegate()
			{
				mHullColor1.color = colorPicker.value;
				Set("hull1", colorPicker.value);
			});
		});

		EventDelegate.Set(nextSymbol.onClick, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex);
			string[] symbols = GameConfig.symbols;
			string symbol = node.GetChild<string>("symbol");
			// A missing or unknown symbol counts as index 0, so next moves to index 1.
			int index = GetIndexOf(symbols, symbol);
			// RepeatIndex wraps around: with 5 symbols, next on index 4 gives 0, and prev on index
			// 0 gives 4.
			index = NGUIMath.RepeatIndex(index + 1, symbols.Length);
			symbol = symbols[index];
			symbolTex.mainTexture = ShipCloth.GetSymbol(symbol);
			Set("symbol", symbol);
		});

		EventDelegate.Set(prevSymbol.onClick, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex);
			string[] symbols = GameConfig.symbols;
			string symbol = node.GetChild<string>("symbol");
			int index = GetIndexOf(symbols, symbol);
			index = NGUIMath.RepeatIndex(index - 1, symbols.Length);
			symbol = symbols[index];
			symbolTex.mainTexture = ShipCloth.GetSymbol(symbol);
			Set("symbol", symbol);
		});

		EventDelegate.Add(hullSlider.onChange, delegate()
		{
			// The faction is expected to have a "Multipliers" child; GetChild's result is used
			// without a null check.
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			// UIProgressBar.current is the slider raising this event. Its 0..1 value maps onto a
			// 0.8..1.2 multiplier, so 0.5 gives 1.0 and 1 gives 1.2.
			node.SetChild(GameTools.statHull, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			// Recomputes the XP gain text from all seven stored multipliers and writes every
			// slider back from the node.
			RefreshSliders(node);
		});

		EventDelegate.Add(sailSlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statSails, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(speedSlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statSpeed, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(mobilitySlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statMobility, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(damageSlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statDamage, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(accuracySlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statAccuracy, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(diplomacySlider.onChange, delegate()
		{
			DataNode node = GameConfig.GetFaction(mIndex).GetChild("Multipliers");
			node.SetChild(GameTools.statDiplomacy, Mathf.Lerp(0.8f, 1.2f, UIProgressBar.current.value));
			RefreshSliders(node);
		});

		EventDelegate.Add(volley.onChange, delegate()
		{
			string volley = this.volley.value;
			DataNode faction = GameConfig.GetFaction(mIndex);
			string[] abs = faction.GetChild<string[]>("Skills");

			bool changed = false;

			if (abs != null)
			{
				// Only the first volley skill found is replaced. For example, ["A",
				// "SkillAimedVolley"] becomes ["A", "SkillRecklessVolley"].
				for (int i = 0; i < abs.Length; ++i)
				{
					string ab = abs[i];

					if (ab == "SkillNormalVolley" ||
						ab == "SkillRecklessVolley" ||
						ab == "SkillAimedVolley")
					{
						abs[i] = volley;
						changed = true;
						break;
					}
				}
			}

			// If no volley skill was found, the choice is appended: ["A"] becomes ["A", choice],
			// and a null list becomes [choice].
			if (!changed)
			{
				if (abs == null) abs = new string[1];
				else System.Array.Resize(ref abs, abs.Length + 1);
				abs[abs.Length - 1] = volley;
			}

			faction.SetChild("Skills", abs);
		});

		EventDelegate.Add(affinity.onChange, delegate()
		{
			DataNode faction = GameConfig.GetFaction(mIndex);
			string aff = affinity.value;

			// "None" removes the key, and Refresh falls back to "None" when the key is absent, so
			// the two match.
			if (aff == "None") faction.RemoveChild("affinity");
			else faction.SetChild("affinity", aff);
		});

		EventDelegate.Add(restrainToggle.onChange, delegate()
		{
			Set("capAnywhere", restrainToggle.value);
		});

		EventDelegate.Set(requireTP.onChange, delegate()
		{
			int num = 0;
			// Input that fails to parse is stored as 0; for example, "12a" saves tp = 0.
			int.TryParse(requireTP.value, out num);
			Set("tp", num);
		});

		EventDelegate.Set(requireRep.onChange, delegate()
		{
			int num = 0;
			int.TryParse(requireRep.value, out num);
			Set("rep", num);
		});
	}

	/// <summary>
	/// Returns 0 when the symbol isn't found, which can't be told apart from a match on the first
	/// symbol.
	/// </summary>
	static int GetIndexOf (string[] symbols, string symbol)
	{
		for (int i = 0; i < symbols.Length; ++i)
			if (symbols[i] == symbol) return i;
		return 0;
	}

	/// <summary>
	/// Ensure that the UI is in the correct state.
	/// </summary>

	void OnEnable ()
	{
		// Rebuilds the controls whenever the window opens, with the submit handlers muted while
		// fields are filled.
		mCallbacks = false;
		Refresh();
		mCallbacks = true;
	}

	/// <summary>
	/// Set the specified property.
	/// </summary>

	void Set (string child, object obj)
	{
		// Always writes into the faction at the current mIndex.
		GameConfig.GetFaction(mIndex).SetChild(child, obj);
	}

	/// <summary>
	/// Update the visible state of the UI.
	/// </summary>

	void Refresh ()
	{
		DataNode factions = GameConfig.factions;

		// When there are no factions the controls keep whatever they showed before.
		if (factions == null)
		{
			Debug.LogError("No factions found");
			return;
		}

		// With mIndex 2 and 5 children this reads "Faction: 2/4".
		title.text = Localization.Get("Faction") + ": " + mIndex + "/" + (factions.children.size - 1);

		DataNode faction = GameConfig.GetFaction(mIndex);

		string nameStr = faction.GetChild<string>("name");

		// With no stored name, the field stays empty and shows the faction's default name as
		// placeholder text; info is handled the same way below.
		if (string.IsNullOrEmpty(nameStr))
		{
			nameField.defaultText = GameConfig.GetFactionName(mIndex);
			nameField.value = string.Empty;
		}
		else nameField.value = nameStr;

		string infoStr = faction.GetChild<string>("info");

		if (string.IsNullOrEmpty(infoStr))
		{
			infoField.defaultText = GameConfig.GetFactionInfo(mIndex);
			infoField.value = string.Empty;
		}
		else infoField.value = infoStr;

		Color name0 = faction.GetChild<Color>("name0");
		Color name1 = faction.GetChild<Color>("name1");
		Color name2 = faction.GetChild<Color>("name2");
		nameLabel.gradientTop = name0;
		nameLabel.gradientBottom = name1;
		nameLabel.effectColor = name2;

		mMainColor.color = faction.GetChild<Color>("color");
		mSailColor0.color = faction.GetChild<Color>("sail0");
		mSailColor1.color = faction.GetChild<Color>("sail1");
		mHullColor0.color = faction.GetChild<Color>("hull0");
		mHullColor1.color = faction.GetChild<Color>("hull1");
		mPennantColor0.color = faction.GetChild<Color>("pennant0");
		mPennantColor1.color = faction.GetChild<Color>("pennant1");
		mNameColor0.color = name0;
		mNameColor1.color = name1;
		mNameColor2.color = name2;

		symbolTex.mainTexture = ShipCloth.GetSymbol(faction.GetChild<string>("symbol"));

		requireTP.value = faction.GetChild<int>("tp").ToString();
		requireRep.value = faction.GetChild<int>("rep").ToString();

		restrainToggle.value = faction.GetChild<bool>("capAnywhere");

		RefreshSliders(faction.GetChild("Multipliers"));

		affinity.value = faction.GetChild<string>("affinity", "None");

		// The volley popup only changes when a volley skill is found; otherwise it keeps the
		// previous faction's choice.
		string[] skills = faction.GetChild<string[]>("Skills");

		if (skills != null)
		{
			foreach (string ab in skills)
			{
				if (ab == "SkillNormalVolley" ||
					ab == "SkillRecklessVolley" ||
					ab == "SkillAimedVolley")
				{
					volley.value = ab;
					break;
				}
			}
		}
	}

	void RefreshSliders (DataNode mult)
	{
		float hull = mult.GetChild<float>(GameTools.statHull);
		float sails = mult.GetChild<float>(GameTools.statSails);
		float speed = mult.GetChild<float>(GameTools.statSpeed);
		float mobility = mult.GetChild<float>(GameTools.statMobility);
		float damage = mult.GetChild<float>(GameTools.statDamage);
		float accuracy = mult.GetChild<float>(GameTools.statAccuracy);
		float diplomacy = mult.GetChild<float>(GameTools.statDiplomacy);
		// Despite its name this is the mean of the seven multipliers, so all at 1.0 gives 1.0. The
		// XP rate is shown as a whole-number percentage.
		float sum = (hull + sails + speed + mobility + damage + accuracy + diplomacy) / 7f;
		xpGainRate.text = Localization.Format("XP Gain", (GameTools.GetXpGainRate(sum) * 100f).ToString("N0"));

		// This inverts the handlers' 0.8..1.2 mapping: 1.0 gives 0.5. Lerp clamps its t, so a
		// stored 1.3 shows as 1 and a stored 0 shows as 0.
		hullSlider.value = Mathf.Lerp(0f, 1f, (hull - 0.8f) / 0.4f);
		sailSlider.value = Mathf.Lerp(0f, 1f, (sails - 0.8f) / 0.4f);
		speedSlider.value = Mathf.Lerp(0f, 1f, (speed - 0.8f) / 0.4f);
		mobilitySlider.value = Mathf.Lerp(0f, 1f, (mobility - 0.8f) / 0.4f);
		damageSlider.value = Mathf.Lerp(0f, 1f, (damage - 0.8f) / 0.4f);
		accuracySlider.value = Mathf.Lerp(0f, 1f, (accuracy - 0.8f) / 0.4f);
		diplomacySlider.value = Mathf.Lerp(0f, 1f, (diplomacy - 0.8f) / 0.4f);
	}
}
