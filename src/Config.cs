/*
 * Holds the board layouts for the two game versions: the _2 values give a 15 by 15 board and the
 * _0 values a 19 by 19 board. GameManager copies board size, camera size and the C0 and C1
 * positions from one set.
 */
using UnityEngine;
using Obberel;


public class Config : MonoBehaviour
{

    public static int gameVersion = 2;

    public static int chessboardSize_2 = 15;  // 15*15
    public static float orthographicSize_2 = 8.5f;
    public static float c0PositionX_2 = -4.54f;
    public static float c0PositionY_2 = 4.55f;
    public static float c1PositionX_2 = 5.185f;
    public static float c1PositionY_2 = -5.185f;
    public static float pieceScale_2 = 3f;
    public static float signScale_2 = 1.2f;

    public static int chessboardSize_0 = 19;  // 19*19
    public static float orthographicSize_0 = 8.65f;
    public static float c0PositionX_0 = -4.606f;
    public static float c0PositionY_0 = 4.585f;
    public static float c1PositionX_0 = 5.12f;
    public static float c1PositionY_0 = -5.11f;
    public static float pieceScale_0 = 2.5f;
    public static float signScale_0 = 1f;

}
