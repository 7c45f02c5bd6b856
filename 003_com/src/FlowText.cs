using System;
using System.Collections.Generic;
using com.game.config;
using com.ui;
using Cysharp.Threading.Tasks;
using log4net;
using UI;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Floating messages on the UI canvas: each rises from the bottom, stays, then leaves through the top.
/// A new one pushes those still on the screen up by its height.
/// </summary>
public static class FlowText
{
    private const string PrefabPath = "UI/ComFlowText";
    private static readonly List<ComFlowText> Showing = new List<ComFlowText>();
    private static ILog Log => LogManager.GetLogger(nameof(FlowText));

    public static void Show(string message)
    {
        ShowAsync(message);
    }

    /// <summary>
    /// Callers may be off the main thread, where Unity objects must not be touched.
    /// </summary>
    private static async UniTaskVoid ShowAsync(string message)
    {
        await UniTask.SwitchToMainThread();
        ComFlowText flowText = null;
        try
        {
            var go = (GameObject)Object.Instantiate(Resources.Load(PrefabPath), UIManager.Instance.UICanvas.transform);
            flowText = go.GetComponent<ComFlowText>();
            var height = go.GetComponent<RectTransform>().sizeDelta.y;
            foreach (var other in Showing)
            {
                other.TargetPosY += height;
            }

            Showing.Add(flowText);
            flowText.RichMessage = message;
            flowText.SetUpTime = Time.time;
            flowText.TargetPosY = Screen.height / 2f;
            // Times the prefab leaves at zero take the default.
            if (flowText.EnterTimeSpan <= 0) flowText.EnterTimeSpan = AppConst.FlowTextDefaultValue;
            if (flowText.StayTimeSpan <= 0) flowText.StayTimeSpan = AppConst.FlowTextDefaultValue;
            if (flowText.ExitTimeSpan <= 0) flowText.ExitTimeSpan = AppConst.FlowTextDefaultValue;
            await flowText.Performance();
        }
        catch (Exception e)
        {
            Log.Error(e);
        }
        finally
        {
            Showing.Remove(flowText);
            if (flowText != null)
            {
                Object.Destroy(flowText.gameObject);
            }
        }
    }
}
