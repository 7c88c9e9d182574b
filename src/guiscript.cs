/*
 * A Unity HUD component that sizes its bar, pickers and overlays from the screen height once in
 * Start, then re-reads game state every frame in Update and reflects it in the UI. The unit is
 * snap, a fifteenth of the screen height, and most widths and offsets are built from it. Update
 * pulls state from the Player, World and MultiplayerHandler objects: join overlay, edit mode,
 * selected block, rank, god mode and bag item. The chat, smiley and block panels are driven by
 * three flags that the button handlers toggle and Update animates. Smiley changes and chat
 * messages go out through the connection's con object, and clipboard text pasted into the chat log
 * has its angle-bracket tags stripped.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class guiscript : MonoBehaviour {
	/// <summary>
	/// When true, the black join overlay is forced on even while world physics is running.
	/// </summary>
	public bool screenon = false;
	/// <summary>
	/// Text shown on the overlay; while it equals this initial message, Update hides the overlay's
	/// button.
	/// </summary>
	public string displayscript = "Joining game, please wait...";
	/// <summary>
	/// Mirrors PlayerBuild.selectedblock, copied at the start of every Update.
	/// </summary>
	byte selectedblock = 0;
	public Sprite[] smileys = new Sprite[4];
	public Sprite[] accessories = new Sprite[4];
	public Material[] materials = new Material[4];
	public Material[] accmats = new Material[4];
	byte selectedsmiley = 0;
	public bool menu2 = false;
	public bool chatopen = false;
	public bool smileyopen = false;
	public bool blockopen = false;
	public Sprite[] blocks = new Sprite[20];
	public Sprite unallowedblock = new Sprite();
	public Color[] colors = new Color[20];
	/// <summary>
	/// How far the chat log's preferred text height exceeds the space available beside the bar;
	/// negative while the text fits.
	/// </summary>
	public float chatheight = 0f;
	/// <summary>
	/// Whether Return was held last frame, so a held key triggers only once.
	/// </summary>
	bool pushed = false;
	/// <summary>
	/// Chat log text from the previous frame, used to detect new text and scroll to the bottom.
	/// </summary>
	string oldtxt = string.Empty;
	connection con;
	/// <summary>
	/// Clipboard contents as last seen, so tag stripping runs only when the clipboard changes.
	/// </summary>
	string lastcopy = string.Empty;

	// Use this for initialization
	void Start () {
		// Screen.height / 15 is integer division before the float conversion, so 1000 px gives 66,
		// not 66.67.
		float snap = (Screen.height / 15);
		RectTransform panel = gameObject.GetComponent<RectTransform>();
		TouchControls touch = GameObject.Find ("Player").GetComponent<TouchControls>();
		con = GameObject.Find ("MultiplayerHandler").GetComponent<connection>();
		// The bar spans the full width and is snap+20 tall; with a 1080 px screen that is 72+20 =
		// 92.
		panel.sizeDelta = new Vector2(Screen.width, snap+20);
		panel = transform.FindChild("Button").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(Screen.width/8, snap+20);
		panel = transform.FindChild("Smiley").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(snap+10, snap+10);
		// Sits right of the menu button (width/8 wide). For 1920x1080: 240 + 48 + 10 = 298.
		panel.anchoredPosition = new Vector2(Screen.width/8 + snap/1.5f +10, 0);
		panel = transform.FindChild("Smiley").FindChild("Panel2").GetComponent<RectTransform>();
		panel.anchoredPosition = new Vector2(0, snap+10);
		panel.sizeDelta = new Vector2((snap+5)*4+5, snap + 10);
		// The picker children must be named "1" to "4", because their names are parsed with no
		// guard. A name int.Parse rejects throws out of Start.
		foreach(Transform image in panel.transform)
		{
			RectTransform rectr = image.GetComponent<RectTransform>();
			rectr.sizeDelta = new Vector2(snap, snap);
			// x = 5 + (n-1)*(snap+5); with snap 72, child "3" lands at 5 + 2*77 = 159.
			rectr.anchoredPosition = new Vector2(5+((int.Parse(image.name)-1)*snap+5*(int.Parse(image.name)-1)), 0);
		}
		// Guests and local worlds get a zero-size chat button, which hides it without disabling
		// it.
		if ((con.sadname.StartsWith("guest") || PlayerPrefs.GetString("worldtype") == "local"))
		{
			panel = transform.FindChild("Chat").GetComponent<RectTransform>();
			panel.sizeDelta = new Vector2(0, 0);
			panel = transform.FindChild("Chat").FindChild("Button").GetComponent<RectTransform>();
			panel.sizeDelta = new Vector2(0, 0);
		}
		else
		{
			panel = transform.FindChild("Chat").GetComponent<RectTransform>();
			panel.sizeDelta = new Vector2(snap+10, snap+10);
			panel.anchoredPosition = new Vector2(Screen.width/8 + snap/1.5f + snap*2 + 20, 0);
		}
		// Godmode sits one slot further right than Chat; its place is reserved even when Chat is
		// collapsed.
		panel = transform.FindChild("Godmode").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(snap+10, snap+10);
		panel.anchoredPosition = new Vector2(Screen.width/8 + snap/1.5f + snap*3 + 20, 0);

		panel = transform.parent.FindChild("Overlay").FindChild("TextJoin").FindChild("Button").GetComponent<RectTransform>();
		// The overlay's button covers the whole screen.
		panel.sizeDelta = new Vector2(Screen.width, Screen.height); 


		panel = transform.FindChild("Text").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(500, snap);

		//Controls

		panel = transform.parent.FindChild("Mobile1").GetComponent<RectTransform>();
		// On-screen touch controls are a square a third of the screen height, or zero size when
		// touch input is off.
		if (touch.Enabled)
		{
			panel.sizeDelta = new Vector2(Screen.height/3, Screen.height/3);
			panel.anchoredPosition = new Vector2(Screen.height/18, -Screen.height/18);
		}
		else
		{
			panel.sizeDelta = new Vector2(0, 0);
		}

		panel = transform.parent.Find("Mobile1").Find("TouchP3").GetComponent<RectTransform>();
		if (touch.Enabled)
		{
			panel.sizeDelta = new Vector2(Screen.height/6, Screen.height/6);
			panel.anchoredPosition = new Vector2(Screen.height/6, 0);
		}
		else
		{
			panel.sizeDelta = new Vector2(0, 0);
		}



		panel = transform.Find("Panl").GetComponent<RectTransform>();
		// The block picker is a 10 by 2 grid: each cell is snap+5 wide and each row snap+30 tall.
		panel.sizeDelta = new Vector2(((snap+5)*10)+5, (snap+30)*2);
		foreach(Transform image in panel.transform)
		{
			if (image.name.StartsWith("Image"))
			{
				try{
					// Children are "Image0" to "Image19". Suffixes that don't parse are caught and
					// logged.
					int id = int.Parse(image.name.Remove(0,5));
					int rid = 19-id;
					RectTransform rectr = image.GetComponent<RectTransform>();
					rectr.sizeDelta = new Vector2(snap, snap);
					// rid = 19-id puts Image19 at column 0, row 0. For Image4 with snap 72: rid 15
					// gives column 5, row 1, so x = -5-5*77 = -390 and y = 5+102 = 107.
					rectr.anchoredPosition = new Vector2((-5-(rid%10)*(snap+5)), 5+Mathf.Floor(rid/10)*(snap+30));
				}
				catch {
					Debug.Log ("omg error");
				}
			}
		}

		panel = transform.parent.Find("CoinDisplay").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(snap, snap);
		panel = transform.parent.Find("CoinDisplay").Find("Text").GetComponent<RectTransform>();
		panel.sizeDelta = new Vector2(snap*4, snap*.75f);



		panel = transform.Find("Panl").Find("Text2").GetComponent<RectTransform>();
		panel.anchoredPosition = new Vector2(5, -(snap+35));

		panel = transform.Find("Panl").Find("Text3").GetComponent<RectTransform>();
		panel.anchoredPosition = new Vector2(7*(snap+5)+5, -(snap+35));

		// Bar slots Image0 to Image9 are placed right to left: rid = 9-id, so Image9 gets x =
		// -snap-5. "Buttn" children only get their width set to snap.
		foreach(Transform images in transform)
		{
			if (images.name.StartsWith("Image"))
			{
				try{
					int id = int.Parse(images.name.Remove(0,5));
					int rid = 9-id;
					RectTransform rectr = images.GetComponent<RectTransform>();
					rectr.sizeDelta = new Vector2(snap, snap);
					rectr.anchoredPosition = new Vector2(-snap-5-rid*(snap+5), 0);
				}
				catch {
					Debug.Log ("omg error");
				}
			}
			else if (images.name.StartsWith("Buttn"))
			{
				RectTransform rectr = images.GetComponent<RectTransform>();
				rectr.sizeDelta = new Vector2(snap, rectr.sizeDelta.y);
			}
		}
		// Snapshot taken now so clipboard contents from before the scene are not rewritten.
		lastcopy = GUIUtility.systemCopyBuffer;
	}
	
	/// <summary>
	/// Applies selectedsmiley to the HUD icon, the player's mesh and accessory materials, and in
	/// online worlds announces it to the server. Index 0 to 3 comes from the SetSmiley handlers.
	/// </summary>
	public void ChangeSmiley()
	{
		Image img = transform.Find("Smiley").GetComponent<Image>();
		img.sprite = smileys[selectedsmiley];
		MeshRenderer ply = GameObject.Find ("Player").GetComponent<MeshRenderer>();
		ply.material = materials[selectedsmiley];
		img = transform.Find("Smiley").Find("Accessory").GetComponent<Image>();
		img.sprite = accessories[selectedsmiley];
		ply = GameObject.Find ("Player").transform.Find ("Accessory").GetComponent<MeshRenderer>();
		ply.material = accmats[selectedsmiley];
		// A null accessory sprite is hidden by alpha 0 rather than by disabling the Image.
		if (img.sprite == null)
		{
			img.color = new Color (255, 255, 255, 0);
		}
		else
		{
			img.color = new Color (255, 255, 255, 255);
		}
		if (!con.LocalWorld)
		{
			con.con.Send ("f", new object[] {(int)selectedsmiley});
		}
	}

	// Update is called once per frame
	void Update () {

		// All objects are looked up by name every frame. A missing Player, World or Overlay child
		// throws here.
		float snap = (Screen.height / 15);
		Image panel = transform.parent.FindChild("Overlay").GetComponent<Image>();
		Text text = transform.parent.FindChild("Overlay").FindChild("TextJoin").GetComponent<Text>();
		RectTransform rext = transform.parent.FindChild("Overlay").FindChild("TextJoin").GetComponent<RectTransform>();
		RectTransform Wrext = transform.parent.FindChild("Overlay").GetComponent<RectTransform>();
		RectTransform Jrext = transform.parent.FindChild("Overlay").FindChild("TextJoin").FindChild("Button").GetComponent<RectTransform>();
		PlayerBuild pb = GameObject.Find ("Player").GetComponent<PlayerBuild>();
		HandleWorld hw = GameObject.Find ("World").GetComponent<HandleWorld>();
		selectedblock = pb.selectedblock;

		// The overlay is opaque when screenon is forced or physics is not yet running. Otherwise
		// it is transparent, and the side chat log (Panel2) opens for online non-guests.
		if (screenon)
		{
			panel.color = new Color(0, 0, 0, 255);
			rext.localScale = new Vector3(1.0f,1.0f,1.0f);
			Jrext.localScale = new Vector3(0.2f,0.1f,1f);
			rext = transform.parent.FindChild("Panel2").GetComponent<RectTransform>();
			rext.sizeDelta = new Vector2(0,0);
		}
		else
		{
			if (hw.physicsrunning)
			{
				panel.color = new Color(0, 0, 0, 0);
				rext.localScale = new Vector3(0.0f,0.0f,0f);
				Jrext.localScale = new Vector3(0f,0f,0f);
				if (!(con.sadname.StartsWith("guest")) && PlayerPrefs.GetString("worldtype") != "local")
				{
					rext = transform.parent.FindChild("Panel2").GetComponent<RectTransform>();
					rext.sizeDelta = new Vector2(Screen.width/4, Screen.height-snap-20);
				}
				else
				{
					rext = transform.parent.FindChild("Panel2").GetComponent<RectTransform>();
					rext.sizeDelta = new Vector2(0,0);
				}
			}
			else
			{
				panel.color = new Color(0, 0, 0, 255);
				rext.localScale = new Vector3(1.0f,1.0f,1.0f);
				Jrext.localScale = new Vector3(0.2f,0.1f,1f);
				rext = transform.parent.FindChild("Panel2").GetComponent<RectTransform>();
				rext.sizeDelta = new Vector2(0,0);
			}
		}

		// Compares against the 255 alpha assigned above, which marks the overlay as shown this
		// frame.
		if (panel.color.a == 255)
		{
			text.text = "\n\n" + displayscript;
			Wrext.localScale = new Vector3(1.01f, 1.01f,1f);
			text.fontSize = Screen.height/20;
		}
		else
		{
			Wrext.localScale = new Vector3(0.0f,0.0f,0f);
		}
		// The overlay's button stays hidden while the join message is showing and appears once
		// displayscript is set to anything else.
		if (displayscript == "Joining game, please wait...")
		{
			Jrext.localScale = new Vector3(0f,0f,0f);
		}
		else
		{
			Jrext.localScale = new Vector3(0.2f,0.1f,1f);
		}
		rext = transform.FindChild("Text").GetComponent<RectTransform>();
		rext.localScale = con.edit ? new Vector3(0,0,0) : new Vector3(1f,1f,1f);
		

		// Reads the id from the sixth character on. Names shorter than five characters or without
		// a numeric suffix throw and are silently skipped. Slots show only in edit mode, and the
		// frame lights on id == selectedblock % 10, so block 13 highlights slot 3.
		foreach(Transform thing in transform)
		{
			if (!thing.name.StartsWith("Button"))
			{
				try{
					int id = int.Parse(thing.name.Remove(0,5));
					rext = thing.GetComponent<RectTransform>();
					Image im = thing.FindChild("Button").GetComponent<Image>();
					rext.localScale = con.edit ? new Vector3(1,1,1) : new Vector3(0f,0f,0f);
					if (id == selectedblock%10 && con.edit)
					{
						im.color = new Color(255, 255, 255, 255);
					}
					else
					{
						im.color = new Color (255, 255, 255, 0);
					}
				}
				catch {
				}
			}
		}
		
		rext = transform.FindChild("Chat").FindChild("Panel2").GetComponent<RectTransform>();
		rext.sizeDelta = new Vector3(Screen.width/2, snap, 1);
		rext.anchoredPosition = new Vector3(0, snap + 10, 0);
		// The open and close animation steps scale by 0.1 per frame, taking about ten frames.
		// Closing stops once x is 0.05 or less, so a closed panel keeps a near-zero scale.
		if (chatopen)
		{
			if (rext.localScale.x < 1)
			{
				rext.localScale += new Vector3(.1f, .1f, 0);
			}
		}
		else
		{
			if (rext.localScale.x > 0.05f)
			{
				rext.localScale -= new Vector3(.1f, .1f, 0);
			}
		}
		rext = transform.FindChild("Smiley").FindChild("Panel2").GetComponent<RectTransform>();
		if (smileyopen)
		{
			if (rext.localScale.x < 1)
			{
				rext.localScale += new Vector3(.1f, .1f, 0);
			}
		}
		else
		{
			if (rext.localScale.x > 0.05f)
			{
				rext.localScale -= new Vector3(.1f, .1f, 0);
			}
		}
		rext = transform.FindChild("Panl").GetComponent<RectTransform>();
		if (blockopen)
		{
			if (rext.localScale.x < 1)
			{
				rext.localScale += new Vector3(.1f, .1f, 0);
			}
		}
		else
		{
			if (rext.localScale.x > 0.05f)
			{
				rext.localScale -= new Vector3(.1f, .1f, 0);
			}
		}
		rext = transform.FindChild("Chat").FindChild("Panel2").FindChild("InputField").GetComponent<RectTransform>();
		// Input width (3/8 screen - 10) plus button width (1/8) fits inside the half-screen chat
		// panel.
		rext.sizeDelta = new Vector3(Screen.width/8*3-10, snap-10, 1);
		rext = transform.FindChild("Chat").FindChild("Panel2").FindChild("Button").GetComponent<RectTransform>();
		rext.sizeDelta = new Vector3(Screen.width/8, snap-10, 1);

		text = transform.parent.FindChild("Panel2").FindChild("InputField").FindChild("Text").GetComponent<Text>();
		text.fontSize = Screen.width/64;
		// The available height is the screen minus the bar (snap+20); the content box gets the
		// overflow plus 1.5 lines of padding.
		chatheight = text.preferredHeight - (Screen.height - snap - 20);
		RectTransform rextT = text.transform.parent.GetComponent<RectTransform>();
		rextT.sizeDelta = new Vector3(rextT.sizeDelta.x, text.preferredHeight + text.fontSize*1.5f - (Screen.height - snap - 20), 1);
		// When the log exceeds 200 lines' worth of height, everything up to and including the
		// first newline is dropped. At most one line goes per frame; with font size 30 the limit
		// is 6000 px.
		if (text.preferredHeight > text.fontSize*200)
		{
			InputField inp = transform.parent.FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
			for(int i = 0; i < inp.text.Length; i++)
			{
				if (inp.text[i] == '\n')
				{

					i++;
					inp.text = inp.text.Remove(0, i);
					break;
				}
			}
		}


		if (oldtxt != text.text)
		{
			// Any change to the log text scrolls to the bottom (normalized position 0).
			text.transform.parent.transform.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
		}
		oldtxt = text.text;


		// Fires only on the frame Return goes down. The first press opens chat and focuses the
		// input; the next press sends.
		if (!pushed && Input.GetKey(KeyCode.Return))
		{
			if (!chatopen)
			{
				Chatbutton ();
				InputField inp = transform.FindChild("Chat").FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
				inp.Select();
				inp.ActivateInputField();
			}
			else
			{
				Chatsend();
			}
		}
		pushed = Input.GetKey(KeyCode.Return);

		bool hasbag = false;
		// Local worlds never have the bag, so the fourth smiley option is collapsed by zeroing its
		// x scale.
		if (!con.LocalWorld)
		{
			if (con.items[0] > 0)
			hasbag = true;


		}

		rext = transform.FindChild("Smiley").FindChild("Panel2").FindChild("4").GetComponent<RectTransform>();
		rext.localScale = new Vector3(hasbag ? 1 : 0, 1, 1);



		if (con.rank == 0) {
						// Image18 in the picker is hidden for rank 0 and otherwise given a z scale
						// of 15, which the highlight loop below reads.
						transform.Find("Panl").Find ("Image18").localScale = new Vector2 (0, 0);
				} else
						transform.Find ("Panl").Find ("Image18").localScale = new Vector3 (1, 1, 15);

		PlayerPhysics pp = pb.GetComponent<PlayerPhysics>();
		text = transform.Find("Godmode").GetComponent<Text>();
		// The Godmode label shows only when con.god is set; it is white while the player is in god
		// mode and black otherwise.
		if (con.god)
		{
			text.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
			if (pp.isgod)
			{
				text.color = new Color32(255, 255, 255, 255);
			}
			else
			{
				text.color = new Color32(0, 0, 0, 255);
			}
		}
		else
		{
			text.GetComponent<RectTransform>().localScale = new Vector3(0f, 0f, 0f);
		}

		foreach(Transform images in transform)
		{
			if (images.name.StartsWith("Image"))
			{
				try{
					int id = int.Parse(images.name.Remove(0,5));
					panel = images.GetComponent<Image>();
					// A value of 16 takes the RawImage path, using materials[16]'s texture and
					// hiding the sprite; every other id uses blocks[] and colors[]. Only
					// UnityException is caught here.
					if (pb.blockbar[id] != 16)
					{
						panel.sprite = blocks[pb.blockbar[id]];
						panel.color = colors[pb.blockbar[id]];
						RawImage raw = images.Find("RawImage").GetComponent<RawImage>();
						raw.color = new Color(0,0,0,0);
					}
					else
					{
						panel.color = new Color(0, 0, 0, 0);
						RawImage raw = images.Find("RawImage").GetComponent<RawImage>();
						raw.texture = materials[pb.blockbar[id]].mainTexture;
						raw.color = colors[pb.blockbar[id]];
					}
				}
				catch(UnityException e) {
					Debug.Log ("Error: " + e.ToString());
				}
			}
		}
		rext = transform.Find("Panl").GetComponent<RectTransform>();
		foreach(Transform images in rext.transform)
		{
			if (images.name.StartsWith("Image"))
			{
				try{
					int id = int.Parse(images.name.Remove(0,5));
					panel = images.Find("Button").GetComponent<Image>();
					// Each picker image's z scale is read as the block id it stands for; it lights
					// when it matches the block in the selected bar slot.
					panel.color = pb.blockbar[pb.selectedblock] == images.GetComponent<RectTransform>().localScale.z ? new Color(255, 255, 255, 255) : new Color (255, 255, 255, 0);
				}
				catch {
					Debug.Log ("omg error");
				}
			}
		}

		InputField inp2 = transform.parent.FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
		// Strips <...> tags from newly changed clipboard text while the chat log field has focus.
		// it walks the original string and up the shrinking copy.
		if (lastcopy != GUIUtility.systemCopyBuffer && inp2.isFocused)
		{
			int it = 0;
			int up = 0;
			int home = 0;

			string copy = GUIUtility.systemCopyBuffer;
			bool intag = false;

			while(it < GUIUtility.systemCopyBuffer.Length)
			{
				char dat = GUIUtility.systemCopyBuffer[it];
				try{
					// A '<' followed by character code 157, or at the very end, does not open a
					// tag. An unclosed '<' is left in place.
					if (dat == '<' && it + 1 < GUIUtility.systemCopyBuffer.Length && GUIUtility.systemCopyBuffer[it+1] != 157)
					{
						print (GUIUtility.systemCopyBuffer[it]);
						print (GUIUtility.systemCopyBuffer[it+1]);
						home = up;
						intag = true;
					}
					else if (dat == '>' && intag)
					{
						copy = copy.Remove (home, up-home+1);
						// This is home-1, and the increment below brings up to home. For "a<b>c":
						// '<' at 1 sets home=1, '>' at 3 removes 3 chars, giving "ac", and up
						// returns to 1 for 'c'.
						up = it-(it-home+1);
						intag = false;
					}
				}
				catch(UnityException e)
				{
					print (e);
				}

				it++;
				up++;
			}
			GUIUtility.systemCopyBuffer = copy;

		}
		// Updated after writing back, so the stripped text is not processed again next frame.
		lastcopy = GUIUtility.systemCopyBuffer;
	}

	/// <summary>
	/// Disconnect errors, including a missing handler, are swallowed so the menu scene always
	/// loads.
	/// </summary>
	public void gotoMenu()
	{
		try{
			connection con = GameObject.Find ("MultiplayerHandler").GetComponent<connection>();
			con.con.Disconnect ();
		}
		catch {
		}
		
		SceneManager.LoadScene ("menu");
	}

	public void Chatbutton()
	{
		// Chat toggles only for online non-guests; opening it closes the other two panels.
		if (!(con.sadname.StartsWith("guest")) && PlayerPrefs.GetString("worldtype") != "local")
		{
			chatopen = !chatopen;
			if (smileyopen)
			{
				smileyopen = false;
			}
			if (blockopen)
			{
				blockopen = false;
			}
		}
	}

	/// <summary>
	/// Each panel button toggles its own flag and closes the other two, so at most one panel is
	/// open after any of these calls.
	/// </summary>
	public void Smileybutton()
	{
		smileyopen = !smileyopen;
		if (chatopen)
		{
			chatopen = false;
		}
		if (blockopen)
		{
			blockopen = false;
		}
	}

	public void Blockbutton()
	{
		blockopen = !blockopen;
		if (chatopen)
		{
			chatopen = false;
		}
		if (smileyopen)
		{
			smileyopen = false;
		}
	}

	/// <summary>
	/// Sends the field's text as a "say" message, even when it is empty, then clears and unfocuses
	/// it and closes chat.
	/// </summary>
	public void Chatsend()
	{
		connection con = GameObject.Find ("MultiplayerHandler").GetComponent<connection>();
		InputField inp = transform.FindChild("Chat").FindChild("Panel2").FindChild("InputField").GetComponent<InputField>();
		string sentchat = inp.text;
		inp.text = string.Empty;
		con.con.Send ("say", new object[] {sentchat});
		chatopen = false;
		inp.DeactivateInputField();
	}

	/// <summary>
	/// SetSmiley1 to 4 map to indices 0 to 3 of the smiley, accessory and material arrays.
	/// </summary>
	public void SetSmiley1()
	{
		selectedsmiley = 0;
		ChangeSmiley ();
	}
	public void SetSmiley2()
	{
		selectedsmiley = 1;
		ChangeSmiley ();
	}
	public void SetSmiley3()
	{
		selectedsmiley = 2;
		ChangeSmiley ();
	}
	public void SetSmiley4()
	{
		selectedsmiley = 3;
		ChangeSmiley ();
	}

}
