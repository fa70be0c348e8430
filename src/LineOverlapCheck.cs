/*
 * Lists the grid squares crossed on the way from start to destination, one axis step at a time.
 * The list leaves out start and ends on destination.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LineOverlapCheck
{
    public static List<int2> GetSquaresInPath(int2 start, int2 destination)
    {
        int xDistance = destination.x - start.x;
        int yDistance = destination.y - start.y;

        int xLength = Mathf.Abs(xDistance);
        int yLength = Mathf.Abs(yDistance);
        int xStep = xDistance <= 0 ? -1 : 1;
        int yStep = yDistance <= 0 ? -1 : 1;

        int2 currentPosition = new int2(start.x, start.y);

        List<int2> squaresInPath = new List<int2>();

        int iteratedX = 0;
        int iteratedY = 0;

        while (iteratedX < xLength || iteratedY < yLength)
        {
            // A zero-length axis divides to infinity and so is never stepped.
            float percentX = (.5f + iteratedX) / xLength;
            double percentY = (.5 + iteratedY) / yLength;

            // Steps on the axis whose next half-square boundary is nearer in fractional progress,
            // and ties go to y. From (0,0) to (2,1) this gives (1,0), (1,1), (2,1).
            if (percentX < percentY)
            {
                currentPosition.x += xStep;
                iteratedX++;
            }
            else
            {
                currentPosition.y += yStep;
                iteratedY++;
            }

            squaresInPath.Add(new int2(currentPosition.x, currentPosition.y));
        }

        return squaresInPath;
    }
}
