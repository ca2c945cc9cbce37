/*
 * Serializable grouping of one chat tab's parent area, content area and tab button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ChatWindow
{
    public RectTransform ParentTransform;

    public RectTransform Content;

    public Button TabButton;
}
