/*
 * Serializes a group of settings sections to JSON and loads them back, keeping the tuning context
 * in step. GetJson serializes the sections with enums written as names, then appends its own
 * Common object holding the context's FullVersion and the user register block as hex. LoadJson
 * parses the text, clears faults and registers, sets the context's modes, and opens a batch write.
 * It then resets every section and passes each section present in the JSON its node before
 * committing. IsLoadingDb is raised while sections are reset or loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace MotorTuning;

public class DBAll : ObservableRecipient
{
    private bool isLoadingDb = false;
    private TuningContext context => App.TuningContext;
    public DBBasicSettings BasicSettings { get; set; } = new();
    public DBSpeedProfile SpeedProfile { get; set; } = new();
    public DBDisplayFault DisplayFault { get; set; } = new();
    /// <summary>
    /// Keeping Common out of the serializer lets GetJson add its own Common node without a
    /// duplicate key, which JsonObject.Add would reject.
    /// </summary>
    [JsonIgnore]
    public DBCommon Common { get; set; } = new();

    public DBAll()
    {

    }

    public void InitDb()
    {
        SpeedProfile.InitDbBinding();
    }

    public string GetJson()
    {
        var options = new System.Text.Json.JsonSerializerOptions();
        options.Converters.Add(new JsonStringEnumConverter());
        options.WriteIndented = true;
        var jsonNode = JsonSerializer.SerializeToNode(this, options);
        var jsonObject = jsonNode.AsObject();
        // The user register block plus one trailing byte for its CRC-8.
        byte[] arr = context.GetUserSpaceRegisters();

        //User Space Register
        var commonNode = new JsonObject
        {
            ["DBSavedVersion"] = App.TuningContext.FullVersion,
            ["UserSpaceRegisters"] = Convert.ToHexString(arr),
        };
        jsonObject.Add("Common", commonNode);

        return jsonObject.ToString();
    }
    [JsonIgnore]
    public bool IsLoadingDb
    {
        get { return isLoadingDb; }
        set
        {
            SetProperty(ref isLoadingDb, value);
        }
    }
    public bool LoadJson(string json)
    {
        IsLoadingDb = true;
        var jsonNode = JsonNode.Parse(json);
        // Parse returns null only for the literal JSON null; malformed text throws instead. Either
        // way, the device is left untouched.
        if (jsonNode == null)
        {
            IsLoadingDb = false;
            return false;
        }
        context.ClearFault();
        context.ClearUserSpaceRegisters();
        context.LookAheadEnable();
        context.SetSTFSTSTBL(true);
        context.SetLT_MODE();

        context.BeginBatchWrite();

        // ResetDB clears IsLoadingDb when it finishes, so the flag is raised again before the
        // sections load.
        ResetDB();

        IsLoadingDb = true;
        if (jsonNode != null)
        {
            var basicSettingsNode = jsonNode["BasicSettings"];
            if (basicSettingsNode != null)
            {
                BasicSettings.LoadJson(basicSettingsNode.AsObject());
            }
            var speedProfileNode = jsonNode["SpeedProfile"];
            if (speedProfileNode != null)
            {
                SpeedProfile.LoadJson(speedProfileNode.AsObject());
            }

            var displayFaultNode = jsonNode["DisplayFault"];
            if (displayFaultNode != null)
            {
                DisplayFault.LoadJson(displayFaultNode.AsObject());
            }

            var commonNode = jsonNode["Common"];
            if (commonNode != null)
            {
                Common.LoadJson(commonNode.AsObject());
            }
        }
        IsLoadingDb = false;
        // Closes the batch opened before ResetDB, after every section has loaded.
        context.CommitBatchWrite();
        IsLoadingDb = false;
        return jsonNode != null;
    }

    /// <summary>
    /// Applies the same mode setup as LoadJson without clearing faults or registers, then resets
    /// the sections. It always returns true.
    /// </summary>
    public bool LoadBasicSettings()
    {
        IsLoadingDb = true;
        context.LookAheadEnable();
        context.SetSTFSTSTBL(true);
        context.SetLT_MODE();

        ResetDB();
        IsLoadingDb = false;
        return true;
    }

    public void ResetDB()
    {
        // The sections reset in the fixed order SpeedProfile, DisplayFault, BasicSettings, after
        // DCSVDIS is set.
        context.SetDCSVDIS(true);
        IsLoadingDb = true;
        SpeedProfile.ResetDB();
        DisplayFault.ResetDB();
        BasicSettings.ResetDB();
        IsLoadingDb = false;
    }
}
