/*
 * Runs the title screen as modes. Start shows the base menu buttons; MapSelect and Donate share a
 * touch-dragged, horizontally scrolling list of Item thumbnails; Credits shows text with a Back
 * label. Show sets donorLevel, the index of the highest owned IAP or -1, and hooks store events
 * that update it and storeStatus. Map and IAP items read donorLevel to decide whether they can be
 * picked. Update handles taps and scroll physics, and OnGUI draws with the same itemRect layout so
 * taps line up with the thumbnails.
 */
using UnityEngine;
using System;
using System.Linq;
using Soomla.Store;

public class MainMenu : MenuBase {
	
	public enum Mode {
		Start,
		MapSelect,
		Donate,
		Credits,
	}

	public class Item {
		public string name;
		public TextureProxy thumbnail;

		public virtual bool enabled (MainMenu menu) {
			return true;
		}
		
		public virtual string display (MainMenu menu) {
			return name;
		}

		public virtual void Go (MainMenu menu) {
			Wwise.Event(AK.EVENTS.PLAY_UI_CLICK, menu.gameObject);
		}
	}

	[Serializable]
	public class Map : Item {
		public int minLevel;
		public bool unlockedByDefault;

		public override bool enabled (MainMenu menu) {
			// A map needs the player's quest level plus either a purchase or default unlocking.
			return Quests.Level >= minLevel && (menu.donorLevel != -1 || unlockedByDefault);
		}
		
		public override string display (MainMenu menu) {
			if (menu.donorLevel != -1 || unlockedByDefault) {
				return Quests.Level >= minLevel ? name : string.Format("{0}\n(level {1})", name, minLevel);
			} else {
				return string.Format("{0}\n(unlock required)", name);
			}
		}

		public override void Go (MainMenu menu) {
			base.Go(menu);
			Tutorial.NextLevel = name;
			MapTransition.Go("Tutorial");
		}
	}

	[Serializable]
	public class IAP : Item {
		public string id;
		public double cost;

		public override bool enabled (MainMenu menu) {
			// Purchases are offered only until one is owned.
			return menu.donorLevel == -1;
		}
		
		public override string display (MainMenu menu) {
			// The {1:C} format shows cost as currency in the current culture.
			return string.Format("{0}\n{1:C}", name, cost);
		}
		
		public override void Go (MainMenu menu) {
			base.Go(menu);
			SoomlaStore.BuyMarketItem(id, null);
		}
	}
	
	public Map[] maps;
	public IAP[] iaps;
	
	public TextureProxy fadeVertical;
	public TextureProxy hero;
	public string[] credits;
	public string donateText;
	public TextureProxy fadeCenter;
	MenuBase.Button unlockButton;

	int donorLevel = -1;
	
	Mode mode;

	/// <summary>
	/// These sizes are scaled by Init.retinaMultiplier when the component is created.
	/// </summary>
	Vector2 mapThumbnailSize = new Vector2(256, 128) * Init.retinaMultiplier;
	Vector2 iapThumbnailSize = new Vector2(128, 128) * Init.retinaMultiplier;
	float listSpacing = 16 * Init.retinaMultiplier;

	Vector2 touchStart;
	Vector2 lastTouch;
	float velocity;
	float touchStartTime;
	static readonly float tapTimeThreshold = 0.6f * Init.retinaMultiplier;
	static readonly float tapDistanceThreshold = 10 * Init.retinaMultiplier;
	static readonly float selectListPadding = 50 * Init.retinaMultiplier;

	float selectListOffset;
	InputProxy selectInput = new InputProxy();
	
	string storeStatus;

	public override void Show () {
		base.Show();

		buttons.Add(new MenuBase.Button {
			text = "Start",
			action = () => transition(Mode.MapSelect),
		});

		if (CheatConsole.Unlocked) {
			// cheats ignore IAPs
			donorLevel = 0;
		} else {
			// get highest purchased IAP
			try {
				// Scans from the last IAP down, so donorLevel ends as the highest owned index. A
				// store exception is logged and leaves donorLevel at -1 unless a match was already
				// found.
				for (int i = iaps.Length - 1; i >= 0; --i) {
					IAP iap = iaps[i];
					if (StoreInventory.NonConsumableItemExists(iap.id)) {
						donorLevel = i;
						break;
					}
				}
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}

		if (donorLevel == -1) {
			buttons.Add(unlockButton = new MenuBase.Button {
				text = "Unlock Full Game",
				action = () => transition(Mode.Donate),
			});
		}

		// A completed purchase sets donorLevel to the bought IAP's index and removes the unlock
		// button. The other store events only change the status text shown on the Donate screen.
		StoreEvents.OnMarketPurchase = (pvi, purchaseToken, payload, orderId) => {
			int i = 0;
			foreach (IAP iap in iaps) {
				if (pvi.ItemId == iap.id) {
					donorLevel = i;
					if (unlockButton != null) {
						buttons.Remove(unlockButton);
						unlockButton = null;
					}
					break;
				}
				++i;
			}
			storeStatus = "Purchase successful.";
		};

		StoreEvents.OnMarketPurchaseStarted = item => {
			storeStatus = "Loading...";
		};

		StoreEvents.OnMarketPurchaseCancelled = item => {
			storeStatus = "Purchase cancelled.";
		};

		StoreEvents.OnUnexpectedErrorInStore = error => {
			storeStatus = error;
		};

		buttons.Add(new MenuBase.Button {
			text = "Fire and Ice",
			action = () => Application.OpenURL("http://game-site.example"),
		});

		buttons.Add(new MenuBase.Button {
			text = "Credits",
			action = () => mode = Mode.Credits,
		});
	}

	void OnDestroy () {
		// Detaches the purchase callback, whose closure refers to this menu.
		StoreEvents.OnMarketPurchase = null;
	}
	
	Rect backButton {
		get { return new Rect(Screen.width * 0.1f, Screen.height * 0.1f, 160, 60); }
	}
	
	/// <summary>
	/// Items sit side by side from the padded left edge, shifted by the scroll offset and centred
	/// vertically. With multiplier 1, offset 0 and 256-wide thumbnails, index 2 starts at x = 50 +
	/// 272 * 2 = 594.
	/// </summary>
	Rect itemRect (Vector2 thumbnailSize, int index) {
		return new Rect(
			selectListPadding + selectListOffset + (thumbnailSize.x + listSpacing) * index,
			Screen.height * 0.5f - thumbnailSize.y * 0.5f,
			thumbnailSize.x,
			thumbnailSize.y
		);
	}
	Rect itemLabelRect (Vector2 thumbnailSize, int index) {
		Rect r = itemRect(thumbnailSize, index);
		r.y += thumbnailSize.y + 4 * Init.retinaMultiplier;
		r.height = 120 * Init.retinaMultiplier;
		return r;
	}

	/// <summary>
	/// Every mode change clears the status text and scrolls the list back to its start.
	/// </summary>
	void transition (Mode m) {
		storeStatus = null;
		selectListOffset = 0;
		mode = m;
	}
	
	protected override void Update () {
		if (!visible) return;
		
		if (mode == Mode.Start) {
			base.Update();
			
		} else if (mode == Mode.Credits) {
		
			InputProxy.Location claimed = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
			if (claimed != null && InputProxy.RectCheck(claimed, backButton, 20)) {
				Wwise.Event(AK.EVENTS.PLAY_UI_CLICK, gameObject);
				transition(Mode.Start);
				return;
			}
		
		} else {
		
			// Both list modes share this input code; only the item array and thumbnail size
			// differ.
			Item[] items = mode == Mode.MapSelect ? (Item[])maps : (Item[])iaps;
			Vector2 thumbnailSize = mode == Mode.MapSelect ? mapThumbnailSize : iapThumbnailSize;
			Vector2 velocityLastTouch = lastTouch;
			bool touching = false;
			
			InputProxy.Location claimed = selectInput.Claimed.FirstOrDefault();
			if (claimed != null) {
				// A release counts as a tap only within tapTimeThreshold of the touch start and
				// under tapDistanceThreshold of movement. The first item rect that contains it
				// wins, and a disabled item swallows the tap without acting.
				if (claimed.phase == TouchPhase.Ended) {
					// check for a tap on an item
					if (Time.time - touchStartTime < tapTimeThreshold) {
						Vector2 tapDelta = claimed.position - touchStart;
						if (tapDelta.magnitude < tapDistanceThreshold) {
							int i = 0;
							foreach (Item item in items) {
								if (InputProxy.RectCheck(claimed, itemRect(thumbnailSize, i), 20)) {
									if (item.enabled(this))	item.Go(this);
									return;
								}
								++i;
							}
						}
					}
				} else {
					velocityLastTouch = claimed.position;
					touching = true;
				}
			} else {
				// A new touch on Back leaves the list; any other new touch is claimed as the start
				// of a drag.
				claimed = GlobalInputProxy.UnclaimedNew.FirstOrDefault();
				if (claimed != null) {
					if (InputProxy.RectCheck(claimed, backButton, 20)) {
						Wwise.Event(AK.EVENTS.PLAY_UI_CLICK, gameObject);
						transition(Mode.Start);
						return;
					}
				
					selectInput.Claim(claimed);
					touchStartTime = Time.time;
					velocityLastTouch = lastTouch = touchStart = claimed.position;
					touching = true;
				}
			}
			
			// start and end are the list's left and right edges, and viewWidth is the narrower of
			// the list and the visible area. As a result a list shorter than the view settles with
			// start at 0.
			float controlWidth = items.Length * (thumbnailSize.x + listSpacing);
			float start = 0 + selectListOffset;
			float end = 0 + start + controlWidth;
			Rect selectClipRect = new Rect(selectListPadding, Mathf.Max(0, Screen.height * 0.5f - thumbnailSize.y * 0.5f - 30 * Init.retinaMultiplier), Screen.width - selectListPadding * 2, thumbnailSize.y + listSpacing);
			float viewWidth = Mathf.Min(selectClipRect.width, controlWidth);
			
			if (touching) {
				float delta = velocityLastTouch.x - lastTouch.x;
				// A drag past an edge is damped by the overshoot. With viewWidth 1000 and start
				// 200, the list moves 0.8 * 0.4 = 0.32 of the finger's travel.
				if (start > 0) delta *= (1 - start / viewWidth) * 0.4f;
				if (end < viewWidth) delta *= (1 - (viewWidth - end) / viewWidth) * 0.4f;
				selectListOffset += delta;
				// Velocity is a smoothed per-frame drag delta that carries into the fling after
				// release.
				velocity = velocity * 0.25f + delta * 0.75f;
			} else {
				bool decelerate = true;
				// Past an edge, velocity is capped at 17 and pulled inward toward a tenth of the
				// overshoot, with each frame's step limited to 2.2. For example, start 100 with
				// velocity 0 gives -2.2 on the first frame. Inside the bounds the fling loses 5%
				// per frame.
				if (start > 0) {
					decelerate = false;
					velocity = Mathf.Min(velocity, 17.0f);
					velocity += Mathf.Max(start * -0.1f - velocity, -2.2f);
				}
				if (end < 0 + viewWidth) {
					decelerate = false;
					velocity = Mathf.Max(velocity, -17.0f);
					velocity += Mathf.Min((0 + viewWidth - end) * 0.1f - velocity, 2.2f);
				}
				if (decelerate) {
					velocity *= 0.95f;
				}
				selectListOffset += velocity;
			}
			// Storing this frame's position makes the next frame's delta the movement since this
			// frame.
			lastTouch = velocityLastTouch;
		}
	}

	protected override void OnGUI () {
		if (!visible) return;
		
		if (mode == Mode.Start) {
			base.OnGUI();
			
			Texture t = hero.proxy;
			GUI.DrawTexture(new Rect((Screen.width - t.width) * 0.5f, Screen.height * 0.1f, t.width, t.height), t);

			if (donorLevel != -1) {
				// The owned purchase's thumbnail is drawn bottom-left.
				t = iaps[donorLevel].thumbnail.proxy;
				GUI.DrawTexture(new Rect(Screen.width * 0.1f, Screen.height * 0.9f - t.height, t.width, t.height), t);
			}
		} else if (mode == Mode.Credits) {
			GUI.skin = skin;
			GUIStyle label = GUI.skin.GetStyle("Label");
			
			label.alignment = TextAnchor.UpperLeft;
			label.fontSize = (int)(24 * Init.retinaMultiplier);
			label.normal.textColor = Color.white;
			GUI.Label(backButton, "Back", label);
			
			GUI.DrawTexture(new Rect(Screen.width * 0.25f, 0, Screen.width * 0.5f, Screen.height), fadeCenter.proxy);
			
			label.alignment = TextAnchor.UpperCenter;
			label.fontSize = (int)(18 * Init.retinaMultiplier);
			int i = 0;
			float y = Screen.height * 0.1f;
			foreach (string line in credits) {
				// Lines are spaced 1.75 font sizes apart, starting a tenth of the way down the
				// screen.
				GUI.Label(new Rect(0, y, Screen.width, label.fontSize * 2), line, label);
				++i;
				y += label.fontSize * 1.75f;
			}
		} else if (mode == Mode.MapSelect || mode == Mode.Donate) {
			GUI.skin = skin;
			
			GUI.DrawTexture(new Rect(0, Screen.height * 0.25f, Screen.width, Screen.height * 0.5f), fadeVertical.proxy);
			
			GUIStyle label = GUI.skin.GetStyle("Label");
			label.alignment = TextAnchor.UpperLeft;
			label.fontSize = (int)(24 * Init.retinaMultiplier);
			label.normal.textColor = Color.white;
			label.alignment = TextAnchor.UpperCenter;
			GUI.Label(backButton, "Back", label);

			Item[] items;

			if (mode == Mode.Donate) {
				GUI.Label(new Rect(Screen.width * 0.3f, Screen.height * 0.1f, Screen.width * 0.4f, 120), donateText, label);
				if (!string.IsNullOrEmpty(storeStatus)) {
					GUI.Label(new Rect(Screen.width * 0.3f, Screen.height * 0.8f, Screen.width * 0.4f, 120), storeStatus, label);
				}
				items = iaps;
			} else {
				items = maps;
			}

			Vector2 thumbnailSize = mode == Mode.MapSelect ? mapThumbnailSize : iapThumbnailSize;
			
			int i = 0;
			foreach (Item map in items) {
				bool enabled = map.enabled(this);
				// Disabled items are drawn at half brightness, and the colour is reset before the
				// label so the text stays white.
				GUI.color = enabled ? Color.white : new Color(0.5f, 0.5f, 0.5f);
				GUI.DrawTexture(itemRect(thumbnailSize, i), map.thumbnail.proxy);
				GUI.color = Color.white;
				GUI.Label(itemLabelRect(thumbnailSize, i), map.display(this), label);
				++i;
			}
		}
	}
}
