/*
 * Fills a promotion page from a PromoInfo. Init sets the page counter and the three localised
 * labels on direct children found by name, and adds extra sprites described by SpriteInfo entries.
 * It also passes the shop entry name to a SerializedPriceEntry if one exists among the children.
 * SpriteInfo.FromTag builds the entries that Init expects in PromoInfo.additionalSprites.
 */
using UnityEngine;
using System.Linq;

public partial class PromoItem : MonoBehaviour
{

	public	partial class	SpriteInfo {

		public string atlasName;
		public string spriteName;

		public Vector3 localPosition;
		public Vector3 localEulerRotation;
		public Vector3 localScale;
		public int spriteDepth;

		/// <summary>
		/// Parses a tag of five ';'-separated fields: "atlas.sprite", then position, Euler rotation
		/// and scale vectors read by Vector3FromString, then an integer depth. Any malformed field
		/// is logged and yields null, so callers must check the result.
		/// </summary>
		public static SpriteInfo FromTag(string tag) {

			var components = tag.Split (';');
			if (components.Length != 5) {
				Debug.LogError ("[PromoItem] There is not 5 \";\"-separated elements in the \"OffersMenuSprite\" tag!");
				return null;
			}

			// Exactly one dot is allowed, so a sprite name that contains a dot is rejected.
			var ids = components [0].Split ('.');
			if (ids.Length != 2) {
				Debug.LogError ("[PromoItem] Could not find both the atlas name and the sprite name in the \"OffersMenuSprite\" tag!");
				return null;
			}

			var vectors = new Vector3[3];
			for (int i = 0; i < 3; i++) {

				if (!Vector3FromString (components [i + 1], out vectors [i])) {
					Debug.LogError ("[PromoItem] One of the Vector's transform in the \"OffersMenuSprite\" tag is non parsable!");
					return null;
				}
			}

			int spriteDepth;
			if (!int.TryParse (components [4], out spriteDepth)) {
				Debug.LogError ("[PromoItem] Sprite Depth in the \"OffersMenuSprite\" tag is non parsable!");
				return null;
			}

			return new SpriteInfo () {
				atlasName = ids [0],
				spriteName = ids [1],
				localPosition = vectors [0],
				localEulerRotation = vectors [1],
				localScale = vectors [2],
				spriteDepth = spriteDepth
			};
		}
	}

	public	class	LabelInfo {
		public LabelInfo(string keyLoc, float fontSize) {
			this.keyLoc = keyLoc;
			this.fontSize = fontSize;
		}

		public	string keyLoc;
		public	float fontSize;
	}

	public	class	PromoInfo {
		public	string			shopEntryName;
		public	LabelInfo		title;
		public	LabelInfo		subtitle;
		public	LabelInfo		description;
		public	System.Collections.Generic.List<SpriteInfo> additionalSprites = new System.Collections.Generic.List<SpriteInfo>();
	}


	public void Init(int page, int totalPage, PromoInfo info) {
		
		// Iterating a Transform visits only its direct children; children with other names or
		// without a UILabel are ignored.
		foreach (Transform c in transform)
		{			
			if (c.name == "Label_Page" && c.GetComponent<UILabel>() != null)
			{
				// Shows, for example, "2/5" for page 2 of 5.
				c.GetComponent<UILabel>().text = page.ToString () + "/" + totalPage.ToString();
			}

			else if (c.name == "Label_Desc" && c.GetComponent<UILabel>() != null) {
				InitLabel(c, info.description);
			}

			else if (c.name == "Label_Title" && c.GetComponent<UILabel>() != null) {
				InitLabel(c, info.title);
			}	
			
			else if (c.name == "Label_SubTitle" && c.GetComponent<UILabel>() != null) {
				InitLabel(c, info.subtitle);
			}						

		}

		// Atlases are matched by name among all loaded UIAtlas objects, inactive ones included,
		// and the first match is used.
		UIAtlas[] atlasCollection = (UIAtlas[])Resources.FindObjectsOfTypeAll(typeof(UIAtlas));

		foreach (var spriteInfo in info.additionalSprites) {

			UIAtlas atlas = atlasCollection.FirstOrDefault (a => a.name == spriteInfo.atlasName);
			UISprite sprite = NGUITools.AddSprite (gameObject, atlas, spriteInfo.spriteName);

			sprite.transform.localPosition = spriteInfo.localPosition;
			sprite.transform.localRotation = Quaternion.Euler(spriteInfo.localEulerRotation);
			sprite.transform.localScale = spriteInfo.localScale;
			sprite.depth = spriteInfo.spriteDepth;
		}

		//	Setup the price entry
		SerializedPriceEntry priceEntry = GetComponentInChildren < SerializedPriceEntry > ();

		if (priceEntry != null)
			priceEntry.ShopEntryName = info.shopEntryName;
	}

	/// <summary>
	/// fontSize also works as a switch: above zero it becomes the label's x and y scale, so 0.8
	/// gives (0.8, 0.8, 1). Exactly zero hides the label, and below zero shows it with its scale
	/// unchanged.
	/// </summary>
	void InitLabel(Transform t, LabelInfo labelInfo) {
		t.GetComponent<UILabel>().KeyLoc = labelInfo.keyLoc;
		if (labelInfo.fontSize > 0.0f) {
			t.localScale = new Vector3(labelInfo.fontSize, labelInfo.fontSize, 1.0f);
		} else if (labelInfo.fontSize == 0.0f) {
			t.gameObject.SetActive(false);
		} else {
			t.gameObject.SetActive(true);
		}
	}
}
