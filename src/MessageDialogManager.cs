/*
 * Holds an ordered list of character messages and shows them one at a time in an NGUI dialog, with
 * Next, Prev and Skip buttons whose state follows the current index. Assigning currentMessage is
 * what redraws the name, text and portrait. Show reapplies the current index, and moving past the
 * end hides the dialog and tells GameSpace it closed. Names and portraits prefer GameSpace's
 * custom characters and fall back to the serialized defaults. ShowEditGUI is an immediate-mode
 * editor for the same list, and WriteXML and ReadXML store it as one element per message.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

public class MessageDialogManager : MonoBehaviour
{
    /// <summary>
    /// One line of dialogue, made of a speaker slot and its text, serialized as a Message element
    /// with c and m children.
    /// </summary>
    public class Message
    {
        private int _character;

        public Message() { }
        public Message(int character, string message)
        {
            this.character = character;
            this.message = message;
        }

        /// <summary>
        /// Speaker slot, clamped to 0..7 on every set, so -1 becomes 0 and 9 becomes 7; this keeps
        /// it a valid index into the eight slot textures and names.
        /// </summary>
        public int character
        {
            get
            {
                return _character;
            }
            set
            {
                _character = value;
                if (_character < 0)
                {
                    _character = 0;
                }
                else if (_character > 7)
                {
                    _character = 7;
                }
            }
        }
        public string message = null;

        public XmlElement GetXMLRoot(XmlNode doc)
        {
            XmlElement root = XMLHelper.WriteNode(doc, "Message");
            return root;
        }

        public XmlNode WriteXML(XmlNode doc)
        {
            XmlElement cNode = GetXMLRoot(doc);

            XMLHelper.WriteNode(cNode, "c", character);
            XMLHelper.WriteNode(cNode, "m", message);

            return cNode;
        }

        public virtual void ReadXML(XmlNode node)
        {
            // Reading goes through the clamping setter, so an out-of-range stored value loads as 0
            // or 7.
            character = XMLHelper.ReadIntNode(node, "c");
            message = XMLHelper.ReadStringNode(node, "m");
        }
    }


    public const int CHARACTER_ABRAXIS = 0;
    public const int CHARACTER_LIA = 1;
    public const int CHARACTER_LOKI = 2;
    public const int CHARACTER_HYBRID = 3;
    public const int CHARACTER_IMPERATOR = 4;
    public const int CHARACTER_ALIANA = 5;

    /// <summary>
    /// Default speaker names indexed by slot; Awake replaces any serialized value with eight
    /// entries, the last two empty.
    /// </summary>
    public string[] characterNames;
    public Texture character0Texture;
    public Texture character1Texture;
    public Texture character2Texture;
    public Texture character3Texture;
    public Texture character4Texture;
    public Texture character5Texture;
    public Texture character6Texture;
    public Texture character7Texture;


    /// <summary>
    /// Static flag shared by all instances, set true by Show and false by Hide.
    /// </summary>
    public static bool messageDialogManagerShowing = false;

    public List<Message> messages = new List<Message>();

    public UITexture characterTexture;

    public UILabel messageText;
    public UILabel characterName;
    public UIButton nextButton;
    public UIButton prevButton;
    public UIButton skipButton;

    private int _currentMessage = 0;

    /// <summary>
    /// Index of the shown message; assigning it is the step that refreshes the dialog's labels,
    /// portrait and buttons.
    /// </summary>
    public int currentMessage
    {
        get
        {
            return _currentMessage;
        }
        set
        {
            _currentMessage = value;
            // Going past the end clamps to the last message, or to 0 when the list is empty, and
            // hides the dialog instead of redrawing it. For example, with three messages, setting
            // 3 leaves 2 and closes the dialog. With an empty list even 0 takes this branch, so
            // ClearMessages and Show on an empty list both hide.
            if (_currentMessage >= messages.Count)
            {
                _currentMessage = messages.Count - 1;
                if (_currentMessage < 0)
                {
                    _currentMessage = 0;
                }

                Hide();
                return;
            }
            else if (_currentMessage < 0)
            {
                _currentMessage = 0;
            }

            if (messages.Count > 0)
            {
                Message m = messages[_currentMessage];

                if (m.character >= 0 && m.character < characterNames.Length)
                {
                    // A custom name from GameSpace wins when one exists for the slot; otherwise
                    // the default from characterNames is used.
                    if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterName(m.character) != null)
                    {
                        characterName.text = GameSpace.instance.customCharacters.GetCharacterName(m.character);
                    }
                    else
                    {
                        characterName.text = characterNames[m.character];
                    }
                }
                else
                {
                    characterName.text = string.Empty;
                }

                if (m.message != null)
                {
                    messageText.text = m.message;
                }
                else
                {
                    messageText.text = string.Empty;
                }

                characterTexture.mainTexture = GetTexture(m.character);

                // On the last message Next reads CLOSE and Skip is hidden; on the first message
                // Prev is hidden.
                if (_currentMessage >= messages.Count - 1)
                {
                    nextButton.transform.Find("Label").GetComponent<UILabel>().text = "CLOSE";
                    NGUITools.SetActive(skipButton.gameObject, false);
                }
                else
                {
                    nextButton.transform.Find("Label").GetComponent<UILabel>().text = "Next";
                    NGUITools.SetActive(skipButton.gameObject, true);
                }

                if (_currentMessage <= 0)
                {
                    NGUITools.SetActive(prevButton.gameObject, false);
                }
                else
                {
                    NGUITools.SetActive(prevButton.gameObject, true);
                }
            }
        }
    }

    /// <summary>
    /// Extra per-slot textures; ClearTextures destroys whatever SetTexture stored here.
    /// </summary>
    private Texture[] altTextures = new Texture[8];

    private void Awake()
    {
        characterNames = new string[] { "Skarsgard Abraxis", "Lia", "Loki Hive", "Abrax... Imper...???", "Loki Imperator", "Aliana", string.Empty, string.Empty};
    }

    /// <summary>
    /// Destroys every held texture, then swaps in a fresh array of the same length so no slot still
    /// refers to a destroyed object.
    /// </summary>
    public void ClearTextures()
    {
        for (int i = 0; i < altTextures.Length; i++)
        {
            if (altTextures[i] != null)
            { 
                Destroy(altTextures[i]);
            }
        }
        altTextures = new Texture[altTextures.Length];
    }

    /// <summary>
    /// A null texture is ignored, so the slot keeps its current texture; c must be 0..7 or the
    /// array access throws.
    /// </summary>
    public void SetTexture(int c, Texture t)
    {
        if (t != null)
        {
            altTextures[c] = t;
        }
    }

    /// <summary>
    /// Portrait lookup: a custom image from GameSpace for the slot takes priority over the
    /// serialized texture field for that slot, and any slot outside 0..7 uses slot 7.
    /// </summary>
    private Texture GetTexture(int c)
    {
        if (c == 0)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(0) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(0);
            else
                return character0Texture;
        }
        else if (c == 1)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(1) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(1);
            else
                return character1Texture;
        }
        else if (c == 2)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(2) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(2);
            else
                return character2Texture;
        }
        else if (c == 3)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(3) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(3);
            else
                return character3Texture;
        }
        else if (c == 4)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(4) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(4);
            else
                return character4Texture;
        }
        else if (c == 5)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(5) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(5);
            else
                return character5Texture;
        }
        else if (c == 6)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(6) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(6);
            else
                return character6Texture;
        }
        else if (c == 7)
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(7) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(7);
            else
                return character7Texture;
        }
        else
        {
            if (GameSpace.instance != null && GameSpace.instance.customCharacters.GetCharacterImage(7) != null)
                return GameSpace.instance.customCharacters.GetCharacterImage(7);
            else
                return character7Texture;
        }
    }

    /// <summary>
    /// Activates the dialog, then reassigns currentMessage to itself so the setter redraws the
    /// current message.
    /// </summary>
    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        messageDialogManagerShowing = true;
        currentMessage = currentMessage;
    }

    /// <summary>
    /// After deactivating, it notifies GameSpace when a GameSpace instance exists.
    /// </summary>
    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
        messageDialogManagerShowing = false;

        if (GameSpace.instance != null)
        {
            GameSpace.instance.MessageDialogClosed();
        }
    }

    public void ClearMessages()
    {
        messages.Clear();
        // Resetting the index after clearing always hides the dialog, because an empty list sends
        // 0 down the past-the-end branch.
        currentMessage = 0;
    }

    public void AddMessage(Message m)
    {
        messages.Add(m);
    }

    /// <summary>
    /// Slots 8 and above are dropped rather than added; negative slots are accepted and clamped to
    /// 0 by Message.
    /// </summary>
    public void AddMessage(int character, string message)
    {
        if (character < 8)
        {
            messages.Add(new Message(character, message));
        }
    }

    public void RemoveMessage(Message m)
    {
        messages.Remove(m);
    }

    /// <summary>
    /// Swaps a message with the one before it. For [A,B,C], moving C finds index 2, removes C to
    /// give [A,B], then inserts it at 1 for [A,C,B]. The first message and messages not in the list
    /// are left alone.
    /// </summary>
    public void MoveMessageEarlier(Message m)
    {
        int i = messages.IndexOf(m);
        if (i > 0)
        {
            messages.Remove(m);
            messages.Insert(i - 1, m);
        }
    }

    /// <summary>
    /// Mirror of MoveMessageEarlier: for [A,B,C], moving A removes it to give [B,C] and inserts it
    /// at 1 for [B,A,C]; the last message is not moved.
    /// </summary>
    public void MoveMessageLater(Message m)
    {
        int i = messages.IndexOf(m);
        if (i >= 0 && i < messages.Count - 1)
        {
            messages.Remove(m);
            messages.Insert(i + 1, m);
        }
    }

    /// <summary>
    /// Scroll position of the editor list, kept across OnGUI calls.
    /// </summary>
    private Vector2 conversationScrollPos = new Vector2(0.0f, 0.0f);

    /// <summary>
    /// Draws the message editor inside the current IMGUI window and returns true when Close was
    /// pressed; with showClose false it always returns false.
    /// </summary>
    public bool ShowEditGUI(int PROPERTIES_WINDOW_WIDTH, int PROPERTIES_WINDOW_HEIGHT, bool showClose=true)
    {
        bool closePressed = false;

        // Close sits in a 20-pixel strip along the bottom of the window.
        GUILayout.BeginArea(new Rect(0, PROPERTIES_WINDOW_HEIGHT - 20, PROPERTIES_WINDOW_WIDTH, 20));
        GUILayout.BeginHorizontal();
        if (showClose && GUILayout.Button("Close"))
        {
            closePressed = true;
        }
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        if (GUILayout.Button("Add Message"))
        {
            AddMessage(CHARACTER_ABRAXIS, "Type message here.");
        }

        // The list fills the window height less 105 pixels left for the other controls.
        conversationScrollPos = GUILayout.BeginScrollView(conversationScrollPos, GUILayout.Height(PROPERTIES_WINDOW_HEIGHT - 105));

        GUIStyle gs = new GUIStyle(GUI.skin.button);
        gs.margin = new RectOffset(0, 0, 2, 0);
        gs.padding = new RectOffset(0, 0, 0, 0);
        gs.contentOffset = new Vector2(-1, 0);

        // Remove and move requests are only recorded during the loop and applied after it, because
        // changing messages while foreach enumerates it would throw.
        Message removeMessage = null;
        Message moveMessageEarlier = null;
        Message moveMessageLater = null;
        foreach (Message m in messages)
        {
            GUILayout.BeginHorizontal();

            GUILayout.BeginVertical(GUILayout.Width(65));
            GUIStyle gsBox = new GUIStyle(GUI.skin.box);
            gsBox.margin = new RectOffset(0, 0, 0, 0);
            gsBox.padding = new RectOffset(0, 0, 0, 0);
            GUILayout.Box(GetTexture(m.character), gsBox, GUILayout.Width(64), GUILayout.Height(64));
            GUILayout.BeginHorizontal();
            // The arrows step the speaker slot, and the Message setter stops them at 0 and 7.
            if (GUILayout.Button("<-", gs, GUILayout.Width(31)))
            {
                m.character--;
            }
            if (GUILayout.Button("->", gs, GUILayout.Width(31)))
            {
                m.character++;
            }
            GUILayout.EndHorizontal();
            GUILayout.EndVertical();

            // A null message is turned into an empty string before it is shown for editing.
            if (m.message == null)
            {
                m.message = string.Empty;
            }
            m.message = GUILayout.TextArea(m.message);

            GUILayout.BeginVertical(GUILayout.Width(24));
            if (GUILayout.Button("x", gs, GUILayout.Width(17)))
            {
                removeMessage = m;
            }
            if (GUILayout.Button("UP", gs, GUILayout.Width(22)))
            {
                moveMessageEarlier = m;
            }
            if (GUILayout.Button("DN", gs, GUILayout.Width(22)))
            {
                moveMessageLater = m;
            }
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        GUILayout.EndScrollView();

        if (removeMessage != null)
        {
            RemoveMessage(removeMessage);
        }
        if (moveMessageEarlier != null)
        {
            MoveMessageEarlier(moveMessageEarlier);
        }
        if (moveMessageLater != null)
        {
            MoveMessageLater(moveMessageLater);
        }

        return closePressed;
    }

    /// <summary>
    /// Root element for the whole conversation; each Message writes its own child under it.
    /// </summary>
    public XmlElement GetXMLRoot(XmlNode doc)
    {
        XmlElement root = XMLHelper.WriteNode(doc, "Messages");
        return root;
    }

    public XmlNode WriteXML(XmlNode doc)
    {
        XmlElement root = GetXMLRoot(doc);
            
        foreach (Message m in messages)
        {
            m.WriteXML(root);
        }
        
        return root;
    }

    public void ReadXML(XmlNode node)
    {
        // Replaces the current list: clearing first also hides the dialog, and then every child
        // node of node is read as one Message.
        ClearMessages();
        foreach (XmlNode cNode in node.ChildNodes)
        {
            Message m = new Message();
            m.ReadXML(cNode);
            AddMessage(m);
        }        
    }
}
