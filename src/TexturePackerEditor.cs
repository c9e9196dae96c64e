/*
 * Packs a set of PNG images into one sprite sheet inside an editor window, shows the sheet with
 * scrolling, panning and click selection, and saves it as a multi-sprite texture asset. Images
 * load into the source list. Each repack hands that list to TexturePacker, which fills the placed
 * list and returns the sheet size, and CreateRenderTexture then redraws the render texture that
 * the view shows. Saving writes the render texture to a PNG and then rewrites that asset's
 * importer sprite list from the placed list. Opening a PNG that already has import settings
 * rebuilds both lists from its sprite rects without repacking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEditor;
using UnityEngine;

namespace VellaNo.Service.TexturePacker
{
    public class TexturePackerEditor : EditorWindow
    {
        /// <summary>
        /// The side information panel sits at x 5 with width 200 and ends at 205, so the texture
        /// view starts to the right of it at this offset.
        /// </summary>
        private const float TEXTURE_VIEW_BEGIN_X = 220f;
        private const float TEXTUREINFO_VIEW_WIDTH = 200f;
        private const float SCROLLBAR_WIDTH = 16f;
        private const float BOTTOM_SCROLLBAR_WIDTH = 16f;
        /// <summary>
        /// Extra scroll range, in pixels, allowed past the sheet's edge once the sheet is larger
        /// than the view.
        /// </summary>
        private const float MAXZOOM_OUTSIDE = 100f;
        /// <summary>
        /// Only a placeholder size for new Texture2D objects; LoadImage replaces it with the
        /// decoded image's own size.
        /// </summary>
        private const int TEXTURE_MAX_SIZE = 1024;

        /// <summary>
        /// Every loaded image, which is the packer's input, and the placed images, whose imgRect is
        /// in sheet pixels with y growing downward; the placed list drives drawing, hit testing,
        /// the info panel and saving.
        /// </summary>
        private List<TexInfo> m_SrcTextureInfo = new List<TexInfo>();
        private List<TexInfo> m_SuccessTexture = new List<TexInfo>();
        /// <summary>
        /// The packed sheet that is shown and saved; while it is null, OnGUI draws only the
        /// toolbar.
        /// </summary>
        private RenderTexture m_Texture;

        /// <summary>
        /// imgPath of the selected placed image, used to find the source entry to delete; empty
        /// means nothing is selected.
        /// </summary>
        private string m_SelectedTexName = string.Empty;
        private Rect m_TextureViewRect;
        private bool m_POT;
        /// <summary>
        /// Popup index for the size constraint; m_POT mirrors it and is true only for index 1.
        /// </summary>
        private int selectedSizeConstraints;
        /// <summary>
        /// Sheet size from the packer or from an opened sheet; it sizes the render texture, the
        /// pixel matrix used for drawing, and the scroll range.
        /// </summary>
        private Vector2 m_TargetTexSize;
        /// <summary>
        /// Offset of the sheet's top-left corner inside the view, in sheet pixels, changed by both
        /// the scrollbars and panning.
        /// </summary>
        protected Vector2 m_ScrollPosition;
        /// <summary>
        /// Selected image rect in sheet coordinates; an empty rect draws no visible highlight.
        /// </summary>
        private Rect m_MouseClickRect;

        [MenuItem("VellaNo/TexturePacker")]
        public static void ShowTexturePacker()
        {
            EditorWindow.GetWindow<TexturePackerEditor>("TexturePacker");
        }

        /// <summary>
        /// The toolbar runs first because its buttons can reset or reload the texture that the rest
        /// of this pass checks and draws.
        /// </summary>
        public void OnGUI()
        {
            Rect toolRect = EditorGUILayout.BeginHorizontal(EditorStyles.toolbar);
            DoToolbarGUI();
            GUILayout.FlexibleSpace();
            EditorGUILayout.EndHorizontal();

            if (m_Texture != null)
            {
                EditorGUILayout.BeginHorizontal();
                // Rebuilt every pass from the window size; for example, an 800-wide window gives a
                // view width of 800 - (220 + 16) = 564.
                m_TextureViewRect = new Rect(TEXTURE_VIEW_BEGIN_X, toolRect.yMax, position.width - (TEXTURE_VIEW_BEGIN_X + SCROLLBAR_WIDTH), position.height - toolRect.height);
                GUILayout.FlexibleSpace();
                // Input is handled before drawing, so scroll, pan and selection changes from this
                // event show up in the same pass.
                HandleScrollbars();
                HandlePanning();
                HandleMouseClick();

                // Showing Texture
                if (Event.current.type == EventType.Repaint)
                {
                    // Style drawing only takes effect during Repaint, so the background is drawn
                    // only for that event type.
                    GUIStyle backgroundStyle = "preBackGround";
                    Rect backgroundRect = new Rect(0, m_TextureViewRect.yMin, position.width - BOTTOM_SCROLLBAR_WIDTH, m_TextureViewRect.height - BOTTOM_SCROLLBAR_WIDTH);
                    backgroundStyle.Draw(backgroundRect, false, false, false, false);
                }

                // To avoid filling the editor window we should use GUI.clip
                GUI.BeginClip(new Rect(TEXTURE_VIEW_BEGIN_X, m_TextureViewRect.yMin, position.width - (TEXTURE_VIEW_BEGIN_X + SCROLLBAR_WIDTH), m_TextureViewRect.height - 46));
                // Inside the clip, coordinates start at the clip's corner, so drawing at minus the
                // scroll offset shifts the sheet; with scroll (50, 30), sheet pixel (50, 30)
                // appears at the view's top-left.
                EditorGUI.DrawTextureTransparent(new Rect(-m_ScrollPosition.x, -m_ScrollPosition.y, m_Texture.width, m_Texture.height), m_Texture);
                // Translucent blue overlay over the selected image, shifted by the same scroll
                // offset as the sheet.
                EditorGUI.DrawRect(new Rect(m_MouseClickRect.xMin - m_ScrollPosition.x, m_MouseClickRect.yMin - m_ScrollPosition.y, m_MouseClickRect.width, m_MouseClickRect.height), new Color(0, 0, 0.5f, 0.5f));
                GUI.EndClip();

                EditorGUILayout.EndHorizontal();

                DoSelectedFrameInspector();
            }
        }

        /// <summary>
        /// Selects the picture under a left click; the Delete key deletes the selected picture.
        /// </summary>
        private void HandleMouseClick()
        {
            // The window-space mouse position becomes sheet coordinates by subtracting the view
            // origin and adding the scroll; a click 80 px right of the view's left edge with
            // scroll x 100 gives sheet x 180.
            if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
            {
                Vector2 mousePosition = Event.current.mousePosition - new Vector2(m_TextureViewRect.xMin, m_TextureViewRect.yMin);
                mousePosition += m_ScrollPosition;
                // Selection is cleared before the hit test so a click on empty space deselects;
                // the first placed rect that contains the point wins.
                m_SelectedTexName = string.Empty;
                m_MouseClickRect = new Rect();
                foreach (var item in m_SuccessTexture)
                {
                    if (item.imgRect.Contains(mousePosition))
                    {
                        m_SelectedTexName = item.imgPath;
                        m_MouseClickRect = item.imgRect;
                        break;
                    }
                }
            }
            // Delete removes only the first source entry whose name matches the selection, repacks
            // the rest, and clears the selection.
            if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Delete)
            {
                for (int i = 0; i < m_SrcTextureInfo.Count; ++i)
                {
                    if (m_SrcTextureInfo[i].imgPath == m_SelectedTexName)
                    {
                        m_SrcTextureInfo.RemoveAt(i);
                        ProcessTextures(m_POT);
                        m_SelectedTexName = string.Empty;
                        m_MouseClickRect = new Rect();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Create the topmost button
        /// </summary>
        private void DoToolbarGUI()
        {
            EditorGUILayout.BeginHorizontal();
            // Open all texture from folder
            if (GUILayout.Button("Open Directory", EditorStyles.toolbarButton))
            {
                // A cancelled folder dialog returns an empty string, which leaves the current
                // sheet untouched.
                string path = EditorUtility.OpenFolderPanel("Open Texture", string.Empty, string.Empty);
                if (path != string.Empty)
                {
                    // A directory load replaces everything: state is reset, only top-level .png
                    // files are read, and packing runs once after all of them are loaded.
                    Reset();
                    string[] files = Directory.GetFiles(path, "*.png", SearchOption.TopDirectoryOnly);
                    for (int i = 0; i < files.Length; ++i)
                    {
                        OpenTextureFile(files[i]);
                    }
                    ProcessTextures(m_POT);
                }
            }

            if (GUILayout.Button("Open File", EditorStyles.toolbarButton))
            {
                string path = EditorUtility.OpenFilePanel("Open Texture", "./", "png");
                if (string.Empty != path)
                {
                    // A file with a .meta beside it is treated as an asset inside the project and
                    // opened as an existing sheet; the path is made relative to the project folder
                    // because the importer lookup needs a project-relative path.
                    if (File.Exists(path + ".meta"))
                    {
                        string filePath = Path.GetRelativePath(Directory.GetCurrentDirectory(), path).Replace('\\', '/');
                        OpenTPTexture(filePath);
                    }
                    else
                    {
                        // A file outside the project is added to the current set, replacing any
                        // entry with the same name, and the whole set is repacked.
                        OpenTextureFile(path);
                        ProcessTextures(m_POT);
                    }
                }
            }

            EditorGUI.BeginChangeCheck();

            string[] sizeConstraints = new string[] { "Any Size", "POT (Power of 2)" };
            int newSizeConstraints = EditorGUILayout.Popup(selectedSizeConstraints, sizeConstraints, EditorStyles.toolbarPopup);
            if (EditorGUI.EndChangeCheck())
            {
                // The flag follows the popup every time it reports a change, but a repack happens
                // only when the chosen index actually differs from the stored one.
                m_POT = (newSizeConstraints == 1);
                if (selectedSizeConstraints != newSizeConstraints)
                {
                    ProcessTextures(m_POT);
                }
                selectedSizeConstraints = newSizeConstraints;
            }

            // saved as Texture
            if (GUILayout.Button("Save as", EditorStyles.toolbarButton))
            {
                // The in-project save dialog returns a project-relative path, which serves both as
                // the file write target and as the key for the importer lookup.
                string path = EditorUtility.SaveFilePanelInProject("Save Texture", string.Empty, "png", string.Empty);
                if (path != string.Empty && null != m_Texture)
                {
                    // The PNG must exist on disk before SerializeTexture, which looks up and edits
                    // the importer for that path.
                    DumpRenderTexture(m_Texture, path);
                    SerializeTexture(path);
                }
            }

            if (GUILayout.Button("Reset", EditorStyles.toolbarButton))
            {
                Reset();
            }

            EditorGUILayout.EndHorizontal();
        }

        /// <summary>
        ///  Texture information panel displayed on the side.
        ///  Display the number and size of the texture.
        /// </summary>
        private void DoSelectedFrameInspector()
        {
            // The panel's rects use the sheet's top-left origin, unlike the bottom-left rects
            // written to the importer on save.
            GUILayout.BeginArea(new Rect(5, m_TextureViewRect.yMin + 20, TEXTUREINFO_VIEW_WIDTH, position.height - 20 - 26));
            GUILayout.BeginVertical("Texture Information", GUI.skin.window);
            GUILayout.Label("Texture size: ", EditorStyles.boldLabel);
            GUILayout.Label("        Width:     " + m_TargetTexSize.x);
            GUILayout.Label("        Height:    " + m_TargetTexSize.y);
            GUILayout.Space(10);

            GUILayout.Label("Number of SubTextures: " + m_SuccessTexture.Count, EditorStyles.boldLabel);
            foreach (var item in m_SuccessTexture)
            {
                GUILayout.Label("        " + item.imgPath);
                Rect itemRect = item.imgRect;
                GUILayout.Label(string.Format("(x:{0},y:{1},w:{2},h:{3})", itemRect.xMin, itemRect.yMin, itemRect.width, itemRect.height));
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }

        /// <summary>
        /// Load a local texture
        /// </summary>
        /// <param name="path">Texture Path</param>
        private void OpenTextureFile(string path)
        {
            // Separators are normalised so splitting on '/' also works for Windows paths.
            path = path.Replace('\\', '/');
            if (!File.Exists(path))
            {
                return;
            }
            var segments = path.Split('/');

            if (segments.Length < 2)
            {
                return;
            }
            // Entries are keyed by parent folder plus file name; for example, "C:/art/icons/a.png"
            // becomes "icons/a.png".
            var name = segments[segments.Length - 2] + "/" + segments[segments.Length - 1];
            // Any entry with the same key is removed first, so reopening an image replaces it
            // rather than adding a second copy.
            foreach (TexInfo item in m_SrcTextureInfo)
            {
                if (item.imgPath == name)
                {
                    m_SrcTextureInfo.Remove(item);
                    break;
                }
            }

            byte[] data = ReadRawTextureData(path);

            Texture2D tex = new Texture2D(TEXTURE_MAX_SIZE, TEXTURE_MAX_SIZE);
            if (!tex.LoadImage(data))
            {
                return;
            }

            TexInfo texInfo = new TexInfo();
            texInfo.tex = tex;
            texInfo.imgPath = name;
            // The rect holds only the image size at the origin; sheet positions come from packing.
            texInfo.SetRect(0, 0, tex.width, tex.height);
            m_SrcTextureInfo.Add(texInfo);
        }

        /// <summary>
        /// Combine Textures
        /// </summary>
        /// <param name="POT">Pack to power-of-two sizes</param>
        private void ProcessTextures(bool POT)
        {
            List<TexInfo> failTexture = new List<TexInfo>();
            // A new packer is built from the whole source list on every repack; it fills the
            // placed list and returns the sheet size that the render texture is then built to.
            TexturePacker texturePacker = new TexturePacker(m_SrcTextureInfo);
            m_TargetTexSize = texturePacker.CombineTexture(POT, m_SuccessTexture, failTexture);
            CreateRenderTexture();
        }

        /// <summary>
        /// Create render texture
        /// </summary>
        private void CreateRenderTexture()
        {
            // A new render texture is made on each pack, sized to the packed sheet, cleared to
            // transparent, and every placed image is drawn into it; the previous one is released.
            if (null != m_Texture)
            {
                m_Texture.Release();
            }
            // Needs a nonzero m_TargetTexSize; the render texture is made at exactly the packed
            // sheet size with a 32-bit depth buffer.
            m_Texture = new RenderTexture((int)m_TargetTexSize.x, (int)m_TargetTexSize.y, 32);
            // The texture is made active only for the clear and deactivated again, so later GUI
            // drawing does not land in it.
            RenderTexture.active = m_Texture;
            GL.Clear(true, true, Color.clear);
            RenderTexture.active = null;
            for (int i = 0; i < m_SuccessTexture.Count; ++i)
            {
                RenderTexture2DToRenderTexture(m_Texture, m_SuccessTexture[i].tex, m_SuccessTexture[i].imgRect);
            }
        }

        /// <summary>
        /// Draw a texture into a rect of the render texture
        /// </summary>
        /// <param name="rt">The target renderTexture</param>
        /// <param name="srcTex">Source texture</param>
        /// <param name="rect">Destination rect</param>
        private void RenderTexture2DToRenderTexture(RenderTexture rt, Texture2D srcTex, Rect rect)
        {
            // Draws into rt with a pixel matrix whose top is 0 and bottom is the sheet height, so
            // rect y grows downward; for example, (0, 0, 64, 64) fills the top-left corner. Push
            // and Pop restore the previous matrix.
            RenderTexture.active = rt;
            GL.PushMatrix();
            GL.LoadPixelMatrix(0f, m_TargetTexSize.x, m_TargetTexSize.y, 0f);
            Graphics.DrawTexture(rect, srcTex);
            GL.PopMatrix();
            RenderTexture.active = null;
        }

        /// <summary>
        /// Save as PNG
        /// </summary>
        /// <param name="rt">Render texture to save</param>
        /// <param name="pngOutPath">Output path of the PNG</param>
        private void DumpRenderTexture(RenderTexture rt, string pngOutPath)
        {
            // ReadPixels copies from whichever render texture is active, so rt is made active for
            // the read and the earlier active one is restored afterward.
            RenderTexture prev = RenderTexture.active;
            Texture2D png = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
            RenderTexture.active = rt;
            png.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            png.Apply();
            File.WriteAllBytes(pngOutPath, png.EncodeToPNG());
            RenderTexture.active = prev;
        }

        /// <summary>
        /// Serialize the sprite import settings
        /// </summary>
        /// <param name="path">Texture Path</param>
        private void SerializeTexture(string path)
        {
            // Right after the PNG is first written, the asset may not be imported yet; a Refresh
            // imports it so the second lookup can find its importer. If both lookups fail, nothing
            // is changed.
            TextureImporter textureImporter = AssetImporter.GetAtPath(path) as TextureImporter;
            if (null == textureImporter)
            {
                AssetDatabase.Refresh();
                textureImporter = AssetImporter.GetAtPath(path) as TextureImporter;
            }
            if (textureImporter != null)
            {
                SerializedObject serializedObject = new SerializedObject(textureImporter);
                // The asset becomes a multiple-mode sprite texture without mipmaps.
                serializedObject.FindProperty("m_TextureType").intValue = (int)TextureImporterType.Sprite;
                serializedObject.FindProperty("m_EnableMipMap").intValue = 0;
                serializedObject.FindProperty("m_SpriteMode").intValue = (int)SpriteImportMode.Multiple;
                // Old file IDs are kept by sprite name so that a sprite with the same name gets
                // its earlier ID back when the list is rebuilt; entries that throw, such as
                // repeated names, are skipped by the catch.
                var recycleName = new Dictionary<string, long>();
                var fileIDToRecycleName = serializedObject.FindProperty("m_FileIDToRecycleName");
                foreach (SerializedProperty item in fileIDToRecycleName)
                {
                    try
                    {
                        recycleName.Add(item.FindPropertyRelative("second").stringValue, item.FindPropertyRelative("first").longValue);
                    }
                    catch (Exception)
                    {
                    }
                }

                fileIDToRecycleName.ClearArray();
                var spriteSheetSprite = serializedObject.FindProperty("m_SpriteSheet.m_Sprites");
                // Borders are also kept by name so that hand-set slicing borders survive a repack.
                var spritesRect = new Dictionary<string, SpriteRect>();
                foreach (SerializedProperty item in spriteSheetSprite)
                {
                    SpriteRect spriteRect = new SpriteRect();
                    spriteRect.m_Border = item.FindPropertyRelative("m_Border").vector4Value;
                    spriteRect.m_Name = item.FindPropertyRelative("m_Name").stringValue;
                    spritesRect.Add(spriteRect.m_Name, spriteRect);
                }
                spriteSheetSprite.ClearArray();
                int recycleIndex = 0;
                // The sprite list is rebuilt in the order of the placed list, one element per
                // placed image.
                for (int i = 0; i < m_SuccessTexture.Count; ++i)
                {
                    var item = m_SuccessTexture[i];
                    SpriteRect spriteRect = null;

                    if (spritesRect.ContainsKey(item.imgPath))
                    {
                        spriteRect = spritesRect[item.imgPath];
                    }
                    spriteSheetSprite.InsertArrayElementAtIndex(i);
                    var element = spriteSheetSprite.GetArrayElementAtIndex(i);
                    // Importer rects use a bottom-left origin while imgRect uses top-left; with a
                    // 256-high sheet, an image at yMin 0 with height 64 gets y = 256 - 0 - 64 =
                    // 192.
                    float yRect = m_Texture.height - item.imgRect.yMin - item.Height;
                    Rect rect = new Rect(item.imgRect.xMin, yRect, item.Width, item.Height);
                    element.FindPropertyRelative("m_Rect").rectValue = rect;

                    element.FindPropertyRelative("m_Border").vector4Value = spriteRect == null ? Vector4.zero : spriteRect.m_Border;
                    element.FindPropertyRelative("m_Name").stringValue = item.imgPath;
                    // Each sprite gets a centred pivot; the border comes from the old entry with
                    // the same name, or is zero if there is none.
                    element.FindPropertyRelative("m_Alignment").intValue = 0;
                    element.FindPropertyRelative("m_Pivot").vector2Value = new Vector2(0.5f, 0.5f);
                    element.FindPropertyRelative("m_TessellationDetail").floatValue = -1f;
                    // Only names that had an old ID get a file-ID entry; recycleIndex packs those
                    // entries tightly from index 0.
                    if (recycleName.ContainsKey(item.imgPath))
                    {
                        fileIDToRecycleName.InsertArrayElementAtIndex(recycleIndex);
                        var fileElement = fileIDToRecycleName.GetArrayElementAtIndex(recycleIndex++);
                        fileElement.FindPropertyRelative("first").longValue = recycleName[item.imgPath];
                        fileElement.FindPropertyRelative("second").stringValue = item.imgPath;
                    }
                }
                // The edits skip Undo, the settings are written to the meta file, and a forced
                // reimport makes the new sprites appear.
                serializedObject.ApplyModifiedPropertiesWithoutUndo();
                AssetDatabase.WriteImportSettingsIfDirty(path);
                AssetDatabase.ImportAsset(path, ImportAssetOptions.ForceUpdate);
            }
        }

        private byte[] ReadRawTextureData(string path)
        {
            byte[] data = null;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                data = new byte[fs.Length];
                fs.Read(data, 0, (int)fs.Length);
            }
            return data;
        }

        /// <summary>
        /// Validation and sprite reading happen before Reset, so a failed open keeps the current
        /// sheet.
        /// </summary>
        private void OpenTPTexture(string path)
        {
            byte[] data = ReadRawTextureData(path);
            Texture2D tex = new Texture2D(TEXTURE_MAX_SIZE, TEXTURE_MAX_SIZE, TextureFormat.ARGB32, false);
            if (!tex.LoadImage(data))
            {
                return;
            }
            AssetImporter textureImporter = AssetImporter.GetAtPath(path);
            if (null == textureImporter)
            {
                return;
            }
            SerializedObject serializedObject = new SerializedObject(textureImporter);
            // Only Sprite-type textures are accepted, because their sprite rects are what get read
            // back.
            if (serializedObject.FindProperty("m_TextureType").intValue != (int)TextureImporterType.Sprite)
            {
                EditorUtility.DisplayDialog("Open Error", path + " , Texture Type is Not \"Sprite(2D and UI)\" ", "OK");
                return;
            }
            var spriteSheetSprite = serializedObject.FindProperty("m_SpriteSheet.m_Sprites");
            var spritesRect = new Dictionary<string, SpriteRect>();
            foreach (SerializedProperty item in spriteSheetSprite)
            {
                SpriteRect spriteRect = new SpriteRect();
                spriteRect.m_Rect = item.FindPropertyRelative("m_Rect").rectValue;
                spriteRect.m_Border = item.FindPropertyRelative("m_Border").vector4Value;
                spriteRect.m_Name = item.FindPropertyRelative("m_Name").stringValue;
                spritesRect.Add(spriteRect.m_Name, spriteRect);
            }
            // Reset zeroes the sheet size, so the size is set from the loaded image after it.
            Reset();
            m_TargetTexSize = new Vector2(tex.width, tex.height);
            foreach (var item in spritesRect)
            {
                TexInfo texInfo = new TexInfo();
                texInfo.imgPath = item.Key;
                // Turns the bottom-left sprite rect into the view's top-left form; with a 256-high
                // sheet, a sprite at y 192 with height 64 gets imgRect y 0.
                texInfo.imgRect = new Rect(item.Value.m_Rect.xMin, tex.height - item.Value.m_Rect.height - item.Value.m_Rect.yMin, item.Value.m_Rect.width, item.Value.m_Rect.height);
                Texture2D subTex = new Texture2D((int)texInfo.Width, (int)texInfo.Height, TextureFormat.ARGB32, false);
                // GetPixels takes the sprite's original bottom-left coordinates, which match
                // Texture2D pixel order, so each sprite is copied into its own texture.
                subTex.SetPixels(0, 0, (int)texInfo.imgRect.width, (int)texInfo.imgRect.height, tex.GetPixels((int)item.Value.m_Rect.xMin, (int)item.Value.m_Rect.yMin, (int)item.Value.m_Rect.width, (int)item.Value.m_Rect.height));
                subTex.Apply();
                texInfo.tex = subTex;
                m_SrcTextureInfo.Add(texInfo);
                // Entries go straight into the placed list without repacking, so the saved layout
                // is kept until the next repack.
                m_SuccessTexture.Add(texInfo);
            }
            // A sheet with no sprite entries becomes a single image named by its file name and
            // covering the whole texture.
            if (spritesRect.Count == 0)
            {
                TexInfo texInfo = new TexInfo();
                texInfo.tex = tex;
                texInfo.imgRect = new Rect(0, 0, tex.width, tex.height);
                texInfo.imgPath = Path.GetFileName(path);
                m_SrcTextureInfo.Add(texInfo);
                m_SuccessTexture.Add(texInfo);
            }
            CreateRenderTexture();
        }

        protected void HandlePanning()
        {
            // Panning is a drag with the right or middle button, or with the left button while Alt
            // is held.
            bool IsPanning = (!Event.current.alt && Event.current.button > 0) || (Event.current.alt && Event.current.button <= 0);
            // Panning applies only when no control holds the mouse, so scrollbar drags and panning
            // do not both react.
            if (IsPanning && GUIUtility.hotControl == 0)
            {
                EditorGUIUtility.AddCursorRect(position, MouseCursor.Pan);
                if (Event.current.type == EventType.MouseDrag)
                {
                    // Subtracting the drag delta makes the sheet follow the mouse; dragging 10 px
                    // right lowers scroll x by 10. Use() consumes the event so later handlers in
                    // this pass skip it.
                    m_ScrollPosition -= Event.current.delta;
                    Event.current.Use();
                }
            }
            // Button presses and releases, and Left Alt key changes, trigger a repaint so the pan
            // cursor and view update at once.
            if (((Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseDown) && IsPanning) || ((Event.current.type == EventType.KeyUp || Event.current.type == EventType.KeyDown) && Event.current.keyCode == KeyCode.LeftAlt))
            {
                Repaint();
            }
        }

        protected void HandleScrollbars()
        {
            // The horizontal bar runs along the bottom of the view and the vertical bar along its
            // right edge; each bar's visible size equals the view size.
            Rect horizontalScrollRect = new Rect(TEXTURE_VIEW_BEGIN_X, m_TextureViewRect.yMax - SCROLLBAR_WIDTH, m_TextureViewRect.width, SCROLLBAR_WIDTH);
            m_ScrollPosition.x = GUI.HorizontalScrollbar(horizontalScrollRect, m_ScrollPosition.x, m_TextureViewRect.width, maxScrollRect.xMin, maxScrollRect.xMax);
            Rect verticalScrollRect = new Rect(m_TextureViewRect.xMax, 0, SCROLLBAR_WIDTH, m_TextureViewRect.height);
            m_ScrollPosition.y = GUI.VerticalScrollbar(verticalScrollRect, m_ScrollPosition.y, m_TextureViewRect.height, maxScrollRect.yMin, maxScrollRect.yMax);
        }

        protected Rect maxScrollRect
        {
            get
            {
                // With no overflow the range equals the view, so nothing scrolls. A 1024-wide
                // sheet in a 564-wide view gives a range of 1124, so scrolling can reach 560,
                // which is 100 px past the sheet's edge.
                return new Rect(0, 0, m_TargetTexSize.x > m_TextureViewRect.width ? m_TargetTexSize.x + MAXZOOM_OUTSIDE : m_TextureViewRect.width, m_TargetTexSize.y > m_TextureViewRect.height ? m_TargetTexSize.y + MAXZOOM_OUTSIDE : m_TextureViewRect.height);
            }
        }

        /// <summary>
        /// Releases the render texture and clears both lists, the selection and the view rect,
        /// which also hides the view until something loads.
        /// </summary>
        private void Reset()
        {
            m_TargetTexSize = Vector2.zero;
            if (null != m_Texture)
            {
                m_Texture.Release();
            }
            m_Texture = null;
            m_SuccessTexture.Clear();
            m_TextureViewRect = new Rect();
            m_SrcTextureInfo.Clear();
            m_SelectedTexName = string.Empty;
            m_MouseClickRect = new Rect();
        }
    }
}
