using System;

namespace Wizards.SaveSystem
{
    /// <summary>
    /// Save behaviour for anything that is instantiated by copying a Prefab.
    /// </summary>
    public class PrefabSaveBehaviour : AbstractSaveBehaviour, ISaveableComponent
    {
        /// <summary>
        /// The "prefab:" prefix keeps prefab blocks apart from named blocks with the same text.
        /// </summary>
        protected override string BlockName { get { return String.Format("prefab:{0}", prefabName); } }
        
        public bool isStatic;
        public string prefabName;

        public LevelEditorCategory category;
        public bool onlyForDevelopers;

        public string displayNameOverride = "";
        public string DisplayName()
        {
            if (displayNameOverride == "")
            {
                return prefabName;
            }
            else
            {
                return displayNameOverride;
            }
        }

        [NonSerialized]
        public int instanceID = -1;

        protected void Awake()
        {
            // The base Awake runs first, and then instanceID is reset to -1, the "unassigned"
            // value.
            base.Awake();
            instanceID = -1;
        }

        /// <summary> Instance ID tells us which instance of a prefab an object is. </summary>
        public void AssignInstanceID()
        {
            // The ID is assigned once; later calls keep the same ID so saved references stay
            // stable.
            if (instanceID == -1)
            {
                instanceID = Managers.Save.GetNextInstanceID();
            }
        }


        /// <summary> Notifies every IBeforeDestroy component in this object's children. </summary>
        public void OnBeforeDestroy ()
        {
            IBeforeDestroy[] _befores = this.GetComponentsInChildren<IBeforeDestroy>();
            foreach (IBeforeDestroy _cb in _befores)
            {
                _cb.OnBeforeDestroy();
            }
        }
        

        // save behaviour data writer
        public virtual void SaveData( IDataBlockRecorder writer )
        {
            // Writes go into whatever block is open; this method opens none itself.
            writer.WriteComment("Prefab");
            writer.WriteData("instanceID", instanceID);
            writer.WriteData("transformPosition", transform.localPosition);
            writer.WriteData("transformRotation", transform.localRotation);
        }

        /// <summary> Reads all data saved by SaveData. </summary>
        public virtual void LoadData( DataBlock data )
        {
            // instanceID, transformPosition and transformRotation must all be present, as each is
            // read without a default.
            instanceID = data["instanceID"].valueAsInt;
            transform.localPosition = data["transformPosition"].valueAsVector3;
            // Previews load position but leave rotation as it is.
            if (!Managers.Save.isPreview)
            {
                transform.localRotation = data["transformRotation"].valueAsQuaternion;
            }
        }

        public virtual void FinishLoadingData()
        {
        }
    }
}
