using UnityEngine;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using Barebones.Logging;


    public class GameMessageBox : MonoBehaviour, IEnhancedScrollerDelegate
    {
        static private GameMessageBox inst;
        static public GameMessageBox instance { get { return inst; } }

        [System.Serializable]
        public enum Type
        {
            Local,
            Team,
            Public
        }

        public Color messageSystem;
        public Color messageTeam;
        public Color messagePublic;

        public TMP_InputField inputField;

        public EnhancedScroller enhancedScroller;

        // Text which will represent the data
        public GameMessageRow rowPrefab;

        public List<Message> messages;

        void Awake()
        {
            inst = this;
            enhancedScroller.Delegate = this;
        }

        static public void Message(string tx,Type t = Type.Local,string nm = null)
        {
            instance.message(tx, t,nm);
        }

        static public void AddText(string txt)
        {
            instance.inputField.text = instance.inputField.text + " " + txt;
        } 

        static public bool IsAdmin()
        {
            if (!instance.inputField.text.ToUpper().Contains("ADMIN"))
                return false;

            return true;
        }

        public void repeat(string tx)
        {
             // An admin command is a line whose first word is ADMIN, as the server reads it.
             if (instance.inputField.text.ToUpper().Split(' ')[0] == "ADMIN")
            {
                GameNetworkManager.SendMessage(UnitHuman.LocalPlayer, inputField.text, true);
            } else
            {
                GameNetworkManager.SendMessage(UnitHuman.LocalPlayer, inputField.text, false);                
                inputField.text = string.Empty;
            }        
        }

        string getTag(Type t,string nm = null)
        {
            string tag = string.Empty;

            switch (t)
            {
                case Type.Local:
                    tag = "<#" + messageSystem.ToRGB() + ">[LOCAL]</color> ";
                    break;
                case Type.Team:
                    if (nm == null)
                        nm = "TEAM";

                    tag = "<#" + messageTeam.ToRGB() +">["+ nm +"]</color> ";
                    break;
                case Type.Public:
                    tag = "<#" + messagePublic.ToRGB() + ">[PUBLIC]</color> ";
                    break;
            }

            return tag;
        }

        void message(string tx,Type t,string nm)
        {                 
            string txt = getTag(t, nm) + tx;

            var messageObj = new Message();            
            messageObj.text = txt;
            messages.Add(messageObj);

            enhancedScroller.ReloadData(1);
        }

        #region EnhancedListView
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return messages.Count;
        }

        // This returns the size of the cell for the scroller to use
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return 20f;

        }

        // This returns our cell
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // first, we get a cell from the scroller by passing a prefab.
            // if the scroller finds one it can recycle it will do so, otherwise
            // it will create a new cell.
            GameMessageRow cellView = enhancedScroller.GetCellView(rowPrefab) as GameMessageRow;

            // in this example, we just pass the data to our cell's view which will update its UI
            cellView.setMessage(messages[dataIndex]);

            // return the cell to the scroller
            return cellView;
        }
        #endregion
    }
