/*
 * Shows placeholder previews on a furniture slot. Each sub-place pairs a furniture place type with
 * a preview object. Lookups and previews act on the sub-places whose type matches, and None is
 * always rejected. Enabling pops a preview up with scale and rise tweens. The type-specific
 * disable shrinks and lowers it before hiding it, while the parameterless disable hides every
 * preview at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class FurniturePlace : MonoBehaviour {
    [NonSerialized]
    public ushort id;
    [SerializeField]
    private float tweenTime = 0.2f;

    /// <summary>
    /// One scale tween and one move tween are shared by all previews of this place.
    /// </summary>
    private DG.Tweening.Tween scaleTween;
    private DG.Tweening.Tween moveTween;
    
    public List<FurnitureSubPlace> allowedFurniture = new();

    public bool TryGetSubPlace(FurniturePlaceType furniturePlaceType, out Transform t) {
        // On failure t stays this object's transform. On success it is the first matching
        // preview's transform.
        t = transform;
        if (furniturePlaceType == FurniturePlaceType.None) {
            return false;
        }
        
        foreach (var fsp in allowedFurniture) {
            if (fsp.furniturePlaceType == furniturePlaceType) {
                t = fsp.placeholderPreview.transform;
                return true;
            }
        }

        return false;
    }

    public void EnablePreview(FurniturePlaceType furniturePlaceType) {
        if (furniturePlaceType == FurniturePlaceType.None) {
            return;
        }

        foreach (var fsp in allowedFurniture) {
            if (fsp.furniturePlaceType == furniturePlaceType) {
                PlayEnableTween(fsp.placeholderPreview);
            }
        }
    }

    public void DisablePreview() {
        foreach (var fsp in allowedFurniture) {
            fsp.placeholderPreview.SetActive(false);
        }
    }

    public void DisablePreview(FurniturePlaceType furniturePlaceType) {
        if (furniturePlaceType == FurniturePlaceType.None) {
            return;
        }
        
        foreach (var fsp in allowedFurniture) {
            if (fsp.furniturePlaceType == furniturePlaceType) {
                if (fsp.placeholderPreview.activeSelf) {
                    PlayDisableTween(fsp.placeholderPreview);
                }
            }
        }
    }
    
    private void PlayEnableTween(GameObject placeholder) {
        // Completing the running tweens first lets any earlier preview finish its end state, such
        // as the restored scale or deactivation, before these fields are reused.
        scaleTween.Complete();
        moveTween.Complete();
        
        var normalY = placeholder.transform.localPosition.y;
        var from = normalY - 0.05f;
        
        var preHeightY = placeholder.transform.localScale.y / 2;
        
        // The preview grows from scale 0 to its current scale. It is set to 0 immediately, before
        // being shown.
        scaleTween = placeholder.transform.DOScale(placeholder.transform.localScale, tweenTime)
            .From(0f, true, false)
            .SetEase(Ease.OutBack);
     
        // Rises from 0.05 below its current local y to half of its local y scale.
        moveTween = placeholder.transform.DOLocalMoveY(preHeightY, tweenTime)
            .From(from, true, false)
            .SetEase(Ease.OutBack);
        
        placeholder.SetActive(true);
    }

    private void PlayDisableTween(GameObject placeholder) {
        scaleTween.Complete();
        moveTween.Complete();
        
        var normalY = placeholder.transform.localPosition.y;
        var to = normalY - 0.05f;
        
        var tempScale = placeholder.transform.localScale;

        scaleTween = placeholder.transform.DOScale(0f, tweenTime)
            .SetEase(Ease.InBack)
            .OnComplete(() => {
                // Restores the original scale after the shrink, so the next enable tweens up to
                // the right size.
                placeholder.transform.localScale = tempScale;
            });
     
        moveTween = placeholder.transform.DOLocalMoveY(to, tweenTime)
            .SetEase(Ease.InBack)
            .OnComplete(() => {
                // The preview is hidden only when the lowering finishes. A preview that is already
                // inactive is never tweened.
                placeholder.SetActive(false);
            });
    }
}

[Serializable]
public class FurnitureSubPlace {
    public GameObject placeholderPreview;
    public FurniturePlaceType furniturePlaceType;
}
