/*
 * Places this box over the chosen texture slot and, through that slot's ChosenTexture, places a
 * second box over the matching terrain texture in one of two atlases. Setting selectedTexture does
 * all of the positioning. GetChosenTexture finds the slot object by name, and GetLevel reads that
 * object's textureHeight.
 */
using UnityEngine;

public class CurrentTextureSelectionBoxScript : MonoBehaviour {
    public GameObject terrainTextureSelectionBoxObject;

    private int _selectedTexture;
    public int selectedTexture {
        get {
            return _selectedTexture;
        }
        set {
            _selectedTexture = value;
            // Slots are 74 units apart with a -3 offset, e.g. slot 2 gives x = 2*74-3 = 145 and y
            // = -3.
            int x = _selectedTexture*74-3;
            int y = -3;
            this.transform.localPosition = new Vector3(x, y, this.transform.localPosition.z);

            ChosenTexture newChosenTexture = this.GetChosenTexture();
            if(newChosenTexture != null) {
                int terrainTextureNumber = newChosenTexture.selectedTexture;
                
                GameObject boxToUseObj = terrainTextureSelectionBoxObject;
                if(boxToUseObj != null) {
                    //move the terrain texture box to selected position
                    if(terrainTextureNumber >= 64) {
                        terrainTextureNumber -= 64;
                    }
                    x = terrainTextureNumber%8*50;
                    y = terrainTextureNumber/8*50;
                    boxToUseObj.transform.localPosition = new Vector3(x, y, boxToUseObj.transform.localPosition.z);
                    //check to see if the terrain textures are showing
                    GameObject terrainTextureScrollContainer1Obj = GameObject.Find("TerrainTextureAtlas1");
                    GameObject terrainTextureScrollContainer2Obj = GameObject.Find("TerrainTextureAtlas2");
                    // The terrain box is shown only when the atlas holding the texture sits at
                    // local x 0; otherwise it is hidden.
                    if(terrainTextureScrollContainer1Obj.transform.localPosition.x == 0 && newChosenTexture.selectedTexture < 64) {
                        boxToUseObj.active = true;
                    } else if(terrainTextureScrollContainer2Obj.transform.localPosition.x == 0 && newChosenTexture.selectedTexture >= 64) {
                        boxToUseObj.active = true;
                    } else {
                        boxToUseObj.active = false;
                    } 
                }
            }
        }
    }

    private void Awake() {
    }

    /// <summary>
    /// Requires the slot object to exist, because GetChosenTexture returns null when it does not.
    /// </summary>
    public int GetLevel() {
        return GetChosenTexture().textureHeight;
    }

    public ChosenTexture GetChosenTexture() {
        GameObject chosenTextureObj = GameObject.Find("ChosenTexture"+_selectedTexture);
        if(chosenTextureObj != null) {
            ChosenTexture chosenTexture = chosenTextureObj.GetComponent<ChosenTexture>();
            return chosenTexture;
        } else {
           return null; 
        }
    }
}
