/*
 * Restores a rifle's own shoulder stock after a detachable stock has taken it over and been
 * removed. It finds the FVRFireArm on its own object or a parent and records the firearm's stock
 * transform once. Each frame it puts the stock back if the firearm has lost it while no stock
 * attachment is mounted.
 */
using UnityEngine;
using FistVR;

public class AttachableStockFix : MonoBehaviour
{
    [Tooltip("Manually assign the base stock position transform if it is not automatically detected from the firearm.")]
    public Transform OverrideBaseStockPos;

    private FVRFireArm m_firearm;
    private Transform m_savedBaseStockPos;
    private bool m_savedBaseHasStock;
    private bool m_hasInitializedBaseStock = false;

    [Tooltip("Forces the base firearm to register an active shoulder stock upon restoring.")]
    public bool OverrideHasActiveStock = true;

    public void Awake()
    {
        InitializeFirearm();
    }

    /// <summary>
    /// The firearm lookup is retried every frame until one is found, and the baseline is captured
    /// once after that.
    /// </summary>
    public void Update()
    {
        if (m_firearm == null)
        {
            InitializeFirearm();
            if (m_firearm == null)
            {
                return;
            }
        }

        // Late initialization in case the base firearm was constructed after this component
        if (!m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }

        // If the base firearm was not configured with an active shoulder stock to begin with, do nothing
        if (!m_savedBaseHasStock)
        {
            return;
        }

        // If the base firearm lost its shoulder stock reference (e.g. stolen by a mounted stock attachment)
        if (!m_firearm.HasActiveShoulderStock || m_firearm.StockPos == null)
        {
            // If the host firearm has NO mounted attachable stocks, restore it to its base state.
            // If an attachable stock IS mounted, do nothing, allowing the attachment's OnUnattached to restore it.
            if (!HasMountedStockAttachment())
            {
                // Restore captured parameters
                m_firearm.StockPos = m_savedBaseStockPos;
                // The flag is always set to true here, even for a firearm that qualified only
                // through OverrideHasActiveStock.
                m_firearm.HasActiveShoulderStock = true;
            }
        }
    }

    private void InitializeFirearm()
    {
        m_firearm = GetComponent<FVRFireArm>();
        if (m_firearm == null)
        {
            m_firearm = GetComponentInParent<FVRFireArm>();
        }

        if (m_firearm != null && !m_hasInitializedBaseStock)
        {
            CaptureBaseStock();
        }
    }

    private void CaptureBaseStock()
    {
        if (m_firearm == null)
        {
            return;
        }

        if (OverrideBaseStockPos != null)
        {
            m_savedBaseStockPos = OverrideBaseStockPos;
        }
        else
        {
            m_savedBaseStockPos = m_firearm.StockPos;
        }

        // A firearm counts as having a base stock if it had one already, or if a stock transform
        // exists and OverrideHasActiveStock is set. If neither holds, Update never changes the
        // firearm.
        m_savedBaseHasStock = m_firearm.HasActiveShoulderStock || (m_savedBaseStockPos != null && OverrideHasActiveStock);
        m_hasInitializedBaseStock = true;
    }

    private bool HasMountedStockAttachment()
    {
        if (m_firearm == null)
        {
            return false;
        }

        // Inactive children are searched too, and a stock counts only while its attachment sits on
        // a mount.
        AttachableStock[] stocks = m_firearm.GetComponentsInChildren<AttachableStock>(true);
        foreach (AttachableStock stock in stocks)
        {
            if (stock != null && stock.Attachment != null && stock.Attachment.curMount != null)
            {
                return true;
            }
        }

        return false;
    }
}
