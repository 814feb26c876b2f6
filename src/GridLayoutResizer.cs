/*
 * Keeps a GridLayoutGroup's cells filling its cross axis. Each frame it compares the rect's width
 * (vertical scrolling) or height (horizontal scrolling) with the last recorded size. When the size
 * differs, Resize recomputes the cell size and keeps the cells' current aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;
using ElmeNex;

public class GridLayoutResizer : UnityEngine.MonoBehaviour
{
    public Direction scrollDirection;
    private float previousCrossSize;
    private float crossSize;

    void Start()
    {
        // Runs the size check at once so the first frame already has sized cells.
        Update();
    }

    public void Resize()
    {
        float myWidth = GetComponent<RectTransform>().rect.width;
        float myHeight = GetComponent<RectTransform>().rect.height;
        GridLayoutGroup layout = GetComponent<GridLayoutGroup>();
        // constraintCount is the number of columns for vertical scrolling or rows for horizontal;
        // the aspect comes from the current cell size, so it is preserved across resizes.
        float numRowsOrColumns = layout.constraintCount;
        float aspect = layout.cellSize.x / layout.cellSize.y;
        if (scrollDirection == Direction.VERTICAL)
        {
            // Example: width 500, padding 10 and 10, spacing 20 and 3 columns give (500 - 20 - 40)
            // / 3 ≈ 146.7; with a 100x50 cell (aspect 2), the new cell is about 146.7x73.3.
            float wcell = (myWidth - layout.padding.left - layout.padding.right - layout.spacing.x * (numRowsOrColumns - 1)) / numRowsOrColumns;
            layout.cellSize = new Vector2(wcell, wcell / aspect);
        }
        else if (scrollDirection == Direction.HORIZONTAL)
        {
            float wcell = (myHeight - layout.padding.top - layout.padding.bottom - layout.spacing.y * (numRowsOrColumns - 1)) / numRowsOrColumns;
            layout.cellSize = new Vector2(wcell * aspect, wcell);
        }
        // The cross-axis size is recorded: height for horizontal scrolling, width otherwise.
        previousCrossSize = scrollDirection == Direction.HORIZONTAL ? myHeight : myWidth;
    }

    void Update()
    {
        crossSize = scrollDirection == Direction.HORIZONTAL ? GetComponent<RectTransform>().rect.height : GetComponent<RectTransform>().rect.width;
        // previousCrossSize starts at 0, so the first call resizes whenever the rect has a nonzero
        // size.
        if (crossSize != previousCrossSize)
        {
            Resize();
        }
    }
}
