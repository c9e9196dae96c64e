// Stand-in for Unity's asset database and serialized import settings (UnityEditor), which can't run
// here. The project folder is the current directory. An asset's import settings live beside it in
// path + ".meta", as JSON of their serialized names, for example
// {"m_TextureType": 8, "m_SpriteSheet": {"m_Sprites": [{"m_Name": "a", "m_Rect": {"x": 0, "y": 0, "width": 8, "height": 8}}]}}
using System.Collections;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

namespace UnityEditor {
    public enum TextureImporterType {
        Sprite = 8
    }

    public enum SpriteImportMode {
        Multiple = 2
    }

    public enum ImportAssetOptions {
        ForceUpdate = 1
    }

    public class AssetImporter : UnityEngine.Object {
        internal string metaPath;
        internal JsonObject settings;

        public static AssetImporter GetAtPath(string path) {
            string metaPath = path + ".meta";
            if (!File.Exists(metaPath)) {
                return null;
            }
            return new TextureImporter { metaPath = metaPath, settings = JsonNode.Parse(File.ReadAllText(metaPath)).AsObject() };
        }
    }

    public class TextureImporter : AssetImporter {
    }

    public static class AssetDatabase {
        // Gives each file under Assets/ that has none a .meta with empty settings.
        public static void Refresh() {
            foreach (string file in Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)) {
                if (!file.EndsWith(".meta") && !File.Exists(file + ".meta")) {
                    File.WriteAllText(file + ".meta", "{}");
                }
            }
        }

        // ApplyModifiedPropertiesWithoutUndo has written the settings already, and there is nothing
        // else to import.
        public static void WriteImportSettingsIfDirty(string path) {
        }

        public static void ImportAsset(string path, ImportAssetOptions options) {
        }
    }

    public class SerializedObject {
        AssetImporter target;
        JsonObject root;

        public SerializedObject(UnityEngine.Object obj) {
            target = (AssetImporter)obj;
            root = target.settings.DeepClone().AsObject();
        }

        public SerializedProperty FindProperty(string propertyPath) {
            string[] names = propertyPath.Split('.');
            SerializedProperty property = new SerializedProperty(root, names[0]);
            for (int i = 1; i < names.Length; i++) {
                property = property.FindPropertyRelative(names[i]);
            }
            return property;
        }

        public bool ApplyModifiedPropertiesWithoutUndo() {
            File.WriteAllText(target.metaPath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            return true;
        }
    }

    // A property is a name in its owner's object; an array element has no name and is the object
    // itself. A property missing from the settings reads as 0 or empty.
    public class SerializedProperty : IEnumerable {
        JsonObject owner;
        string name;

        internal SerializedProperty(JsonObject owner, string name) {
            this.owner = owner;
            this.name = name;
        }

        JsonNode Node {
            get { return name == null ? owner : owner[name]; }
            set { owner[name] = value; }
        }

        JsonArray Array {
            get { return (Node ?? (Node = new JsonArray())).AsArray(); }
        }

        T Get<T>(T missing) {
            return Node == null ? missing : Node.GetValue<T>();
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) {
            return new SerializedProperty((Node ?? (Node = new JsonObject())).AsObject(), relativePropertyPath);
        }

        public int intValue { get { return Get(0); } set { Node = value; } }
        public long longValue { get { return Get(0L); } set { Node = value; } }
        public float floatValue { get { return Get(0f); } set { Node = value; } }
        public string stringValue { get { return Get(string.Empty); } set { Node = value; } }

        float this[string field] {
            get { return FindPropertyRelative(field).floatValue; }
            set { FindPropertyRelative(field).floatValue = value; }
        }

        public Rect rectValue {
            get { return new Rect(this["x"], this["y"], this["width"], this["height"]); }
            set { this["x"] = value.x; this["y"] = value.y; this["width"] = value.width; this["height"] = value.height; }
        }

        public Vector2 vector2Value {
            get { return new Vector2(this["x"], this["y"]); }
            set { this["x"] = value.x; this["y"] = value.y; }
        }

        public Vector4 vector4Value {
            get { return new Vector4(this["x"], this["y"], this["z"], this["w"]); }
            set { this["x"] = value.x; this["y"] = value.y; this["z"] = value.z; this["w"] = value.w; }
        }

        public IEnumerator GetEnumerator() {
            JsonArray elements = Node as JsonArray ?? new JsonArray();
            foreach (JsonNode element in elements) {
                yield return new SerializedProperty(element.AsObject(), null);
            }
        }

        public void ClearArray() {
            Node = new JsonArray();
        }

        public void InsertArrayElementAtIndex(int index) {
            Array.Insert(index, new JsonObject());
        }

        public SerializedProperty GetArrayElementAtIndex(int index) {
            return new SerializedProperty(Array[index].AsObject(), null);
        }
    }
}
