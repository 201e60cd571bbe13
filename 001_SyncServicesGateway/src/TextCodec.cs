using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

/// <summary>
/// Holds each packed constant next to its readable form. The static constructor fills both before
/// any member of the class is used, so code that reads a TextNN field never sees it unset. Each
/// PackedTextNN keeps the exact input that produced its TextNN.
/// </summary>
public class TextCodec
{
    public static string PackedText01;
    public static string Text01;
    public static string PackedText02;
    public static string Text02;
    public static string PackedText03;
    public static string Text03;
    public static string PackedText04;
    public static string Text04;
    public static string PackedText05;
    public static string Text05;
    public static string PackedText06;
    public static string Text06;
    public static string PackedText07;
    public static string Text07;
    public static string PackedText08;
    public static string Text08;
    public static string PackedText09;
    public static string Text09;
    public static string PackedText10;
    public static string Text10;
    public static string PackedText11;
    public static string Text11;
    public static string PackedText12;
    public static string Text12;
    public static string PackedText13;
    public static string Text13;
    public static string PackedText14;
    public static string Text14;
    public static string PackedText15;
    public static string Text15;
    public static string PackedText16;
    public static string Text16;
    public static string PackedText17;
    public static string Text17;
    public static string PackedText18;
    public static string Text18;
    public static string PackedText19;
    public static string Text19;
    public static string PackedText20;
    public static string Text20;
    public static string PackedText21;
    public static string Text21;
    public static string PackedText22;
    public static string Text22;
    public static string PackedText23;
    public static string Text23;
    public static string PackedText24;
    public static string Text24;
    public static string PackedText25;
    public static string Text25;
    public static string PackedText26;
    public static string Text26;
    public static string PackedText27;
    public static string Text27;
    public static string PackedText28;
    public static string Text28;
    public static string PackedText29;
    public static string Text29;
    public static string PackedText30;
    public static string Text30;
    public static string PackedText31;
    public static string Text31;
    public static string PackedText32;
    public static string Text32;
    public static string PackedText33;
    public static string Text33;
    public static string PackedText34;
    public static string Text34;
    public static string PackedText35;
    public static string Text35;
    public static string PackedText36;
    public static string Text36;
    public static string PackedText37;
    public static string Text37;
    public static string PackedText38;
    public static string Text38;
    public static string PackedText39;
    public static string Text39;
    public static string PackedText40;
    public static string Text40;
    public static string PackedText41;
    public static string Text41;
    public static string PackedText42;
    public static string Text42;
    public static string PackedText43;
    public static string Text43;
    public static string PackedText44;
    public static string Text44;
    public static string PackedText45;
    public static string Text45;
    public static string PackedText46;
    public static string Text46;
    public static string PackedText47;
    public static string Text47;
    public static string PackedText48;
    public static string Text48;
    public static string PackedText49;
    public static string Text49;
    public static string PackedText50;
    public static string Text50;
    public static string PackedText51;
    public static string Text51;
    public static string PackedText52;
    public static string Text52;
    public static string PackedText53;
    public static string Text53;
    public static string PackedText54;
    public static string Text54;
    public static string PackedText55;
    public static string Text55;
    public static string PackedText56;
    public static string Text56;
    public static string PackedText57;
    public static string Text57;
    public static string PackedText58;
    public static string Text58;
    public static string PackedText59;
    public static string Text59;
    public static string PackedText60;
    public static string Text60;
    public static string PackedText61;
    public static string Text61;
    public static string PackedText62;
    public static string Text62;
    public static string PackedText63;
    public static string Text63;
    public static string PackedText64;
    public static string Text64;
    public static string PackedText65;
    public static string Text65;
    public static string PackedText66;
    public static string Text66;
    public static string PackedText67;
    public static string Text67;
    public static string PackedText68;
    public static string Text68;
    public static string PackedText69;
    public static string Text69;
    public static string PackedText70;
    public static string Text70;
    public static string PackedText71;
    public static string Text71;
    public static string PackedText72;
    public static string Text72;
    public static string PackedText73;
    public static string Text73;
    public static string PackedText74;
    public static string Text74;
    public static string PackedText75;
    public static string Text75;
    public static string PackedText76;
    public static string Text76;
    public static string PackedText77;
    public static string Text77;
    public static string PackedText78;
    public static string Text78;
    public static string PackedText79;
    public static string Text79;
    public static string PackedText80;
    public static string Text80;
    public static string PackedText81;
    public static string Text81;
    public static string PackedText82;
    public static string Text82;

    /// <summary>
    /// Each assignment decodes its packed value at once, so the class finishes loading with every
    /// TextNN filled. A malformed packed value throws here, and the exception surfaces as a
    /// TypeInitializationException on first use of the class. After that, every later access to the
    /// class fails too.
    /// </summary>
    static TextCodec()
    {
        // PackedText01 is assigned directly rather than through the local text variable. The
        // result is the same: the packed form is stored, then decoded into Text01.
        PackedText01 = "83 3 77 105 5 120 50 2 56 101 3 95 60 4 72 105 5 120 115 1 113 16 2 22 83 3 77 121 5 136 55 2 61 99 3 93 16 4 28 83 5 98 101 1 101 57 2 63 59 4 71 105 5 120 99 1 97 101 3 95 115 5 130";
        Text01 = TextCodec.DecodeText(PackedText01);
        // The local variable is reused for each constant in turn. The packed field and the decode
        // call must read the same value, so assign the field before reusing the variable for the
        // next constant.
        string text = "71 3 65 87 5 102";
        TextCodec.PackedText02 = text;
        TextCodec.Text02 = TextCodec.DecodeText(text);
        text = "71 3 65 87 5 102";
        TextCodec.PackedText03 = text;
        TextCodec.Text03 = TextCodec.DecodeText(text);
        text = "65 3 59 38 4 50 38 6 56";
        TextCodec.PackedText04 = text;
        TextCodec.Text04 = TextCodec.DecodeText(text);
        text = "38 2 44 97 3 91 55 4 67 103 5 118 117 1 115 97 3 91 103 5 118 101 1 101";
        TextCodec.PackedText05 = text;
        TextCodec.Text05 = TextCodec.DecodeText(text);
        text = "83 3 77 58 4 70 97 5 112 57 2 63 58 4 70 16 6 34 83 1 81 38 2 44 73 3 67 34 4 46 65 5 80 16 2 22 99 3 93 111 5 126 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 105 5 120 111 1 109 55 2 61 23 4 35 23 6 41 23 2 29";
        TextCodec.PackedText06 = text;
        TextCodec.Text06 = TextCodec.DecodeText(text);
        text = "41 2 47 101 3 95 97 5 112 50 2 56 105 3 103 55 4 67 103 5 118";
        TextCodec.PackedText07 = text;
        TextCodec.Text07 = TextCodec.DecodeText(text);
        text = "41 2 47 101 3 95 97 5 112 50 2 56 105 3 103 55 4 67 103 5 118 16 2 22 83 3 77 105 5 120 50 2 56 101 3 95 60 4 72 105 5 120 115 1 113 16 2 22 50 4 62 97 5 112 58 2 64 97 3 91 49 4 61 97 5 112 115 1 113 101 3 95 16 4 28 99 5 114 111 1 109 55 2 61 58 4 70 101 5 116 55 2 61 58 4 70 16 6 34 51 2 57 105 3 103 57 4 69 115 5 130 58 2 64 23 4 35 23 6 41 23 2 29";
        TextCodec.PackedText08 = text;
        TextCodec.Text08 = TextCodec.DecodeText(text);
        text = "39 2 45 111 3 105 16 4 28 50 6 68 97 1 95 58 2 64 97 3 91 16 4 28 56 6 74 101 1 101 55 2 61 50 4 62 105 5 120 55 2 61 103 3 97 16 4 28 51 6 69 111 1 109 57 2 63 16 4 28 58 6 76 57 2 63 97 3 91 55 4 67 115 5 130 51 2 57 101 3 95 57 4 69 23 6 41";
        TextCodec.PackedText09 = text;
        TextCodec.Text09 = TextCodec.DecodeText(text);
        text = "83 3 77 111 5 126 117 1 115 57 2 63 99 3 93 101 5 116 109 1 107 97 3 91 105 5 120 54 2 60 115 3 109 54 4 66 111 5 126 58 2 64 16 4 28 105 5 120 115 1 113 16 2 22 54 4 66 111 5 126 99 1 97 107 3 101 101 5 116 50 2 56 23 4 35 16 6 34 42 2 48 57 4 69 121 5 136 16 2 22 97 3 91 103 5 118 97 1 95 105 3 103 55 4 67 16 6 34 54 2 60 97 3 91 58 4 70 101 5 116 57 2 63 23 4 35";
        TextCodec.PackedText10 = text;
        TextCodec.Text10 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 73 3 67 103 5 118 55 2 61 111 3 105 57 4 69 101 5 116 65 1 63 42 2 48 111 3 105 107 5 122 101 1 101 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText11 = text;
        TextCodec.Text11 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 73 3 67 103 5 118 55 2 61 111 3 105 57 4 69 101 5 116 73 1 71 42 2 48 111 3 105 107 5 122 101 1 101 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText12 = text;
        TextCodec.Text12 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 73 3 67 103 5 118 55 2 61 111 3 105 57 4 69 101 5 116 85 1 83 42 2 48 111 3 105 107 5 122 101 1 101 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText13 = text;
        TextCodec.Text13 = TextCodec.DecodeText(text);
        text = "67 3 61 97 5 112 99 1 97 52 2 58 101 3 95 34 4 46 101 5 116 55 2 61 58 4 70 105 5 120 115 1 113 58 2 64 29 4 41 16 6 34";
        TextCodec.PackedText14 = text;
        TextCodec.Text14 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 34 4 46 101 5 116 55 2 61 58 4 70 105 5 120 115 1 113 58 2 64 29 4 41 16 6 34";
        TextCodec.PackedText15 = text;
        TextCodec.Text15 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 67 3 61 111 5 126 55 2 61 50 4 62 105 5 120 58 2 64 105 3 103 111 5 126 55 2 61 49 3 43 29 4 41 16 6 34";
        TextCodec.PackedText16 = text;
        TextCodec.Text16 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 67 3 61 97 5 112 57 2 63 50 4 62 39 6 57 111 1 109 71 3 65 57 4 69 101 5 116 97 1 95 58 2 64 101 3 95 57 4 69 42 6 60 52 2 58 97 3 91 55 4 67 29 6 47 16 2 22";
        TextCodec.PackedText17 = text;
        TextCodec.Text17 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 67 3 61 97 5 112 57 2 63 50 4 62 39 6 57 111 1 109 77 3 71 97 5 112 58 2 64 99 3 93 52 4 64 29 6 47 16 2 22";
        TextCodec.PackedText18 = text;
        TextCodec.Text18 = TextCodec.DecodeText(text);
        text = "35 2 41 105 3 103 54 4 66 58 6 76 101 1 101 57 2 63 67 3 61 97 5 112 57 2 63 50 4 62 39 6 57 111 1 109 38 2 44 101 3 95 115 5 130 115 1 113 42 2 48 52 4 64 97 5 112 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText19 = text;
        TextCodec.Text19 = TextCodec.DecodeText(text);
        text = "40 2 46 57 4 69 101 5 116 51 2 57 105 3 103 60 4 72 29 6 47 16 2 22 29 4 41 16 6 34";
        TextCodec.PackedText20 = text;
        TextCodec.Text20 = TextCodec.DecodeText(text);
        text = "73 3 67 103 5 118 55 2 61 111 3 105 57 4 69 101 5 116 25 2 31 34 4 46 73 5 88 109 1 107 97 3 91 103 5 118 101 1 101 34 2 40 97 3 91 58 4 70 97 5 112 29 2 35 16 4 28";
        TextCodec.PackedText21 = text;
        TextCodec.Text21 = TextCodec.DecodeText(text);
        // Like PackedText01, this constant is stored in its field first and decoded from that
        // field. Keep the field and the decode argument in step if the value changes.
        TextCodec.PackedText22 = "83 3 77 58 4 70 97 5 112 57 2 63 58 4 70 105 5 120 55 2 61 103 3 97 16 4 28 103 5 118 97 1 95 58 2 64 101 3 95 119 5 134 97 1 95 121 3 115 29 4 41 16 6 34";
        TextCodec.Text22 = TextCodec.DecodeText(TextCodec.PackedText22);
        text = "16 2 22 20 4 32";
        TextCodec.PackedText23 = text;
        TextCodec.Text23 = TextCodec.DecodeText(text);
        text = "41 3 35 16 4 28 91 5 106";
        TextCodec.PackedText24 = text;
        TextCodec.Text24 = TextCodec.DecodeText(text);
        text = "16 2 22 105 3 103 115 5 130 16 2 22 57 4 69 101 5 116 97 1 95 50 2 56 111 3 105 55 4 67 54 6 72 121 1 119 33 3 27";
        TextCodec.PackedText25 = text;
        TextCodec.Text25 = TextCodec.DecodeText(text);
        text = "16 2 22 105 3 103 115 5 130 16 2 22 54 4 66 111 5 126 99 1 97 107 3 101 101 5 116 50 2 56 33 3 27";
        TextCodec.PackedText26 = text;
        TextCodec.Text26 = TextCodec.DecodeText(text);
        text = "57 2 63 117 3 111 54 4 66 101 5 116 16 2 22 101 3 95 55 4 67 103 5 118 105 1 103 55 2 61 101 3 95 29 4 41 16 6 34 99 1 97 52 2 58 101 3 95 99 5 114 107 1 105 16 2 22 91 3 85";
        TextCodec.PackedText27 = text;
        TextCodec.Text27 = TextCodec.DecodeText(text);
        text = "22 2 28 16 4 28";
        TextCodec.PackedText28 = text;
        TextCodec.Text28 = TextCodec.DecodeText(text);
        text = "22 2 28 16 4 28";
        TextCodec.PackedText29 = text;
        TextCodec.Text29 = TextCodec.DecodeText(text);
        text = "33 2 39 97 3 91 99 5 114 107 1 105 117 3 111 56 4 68";
        TextCodec.PackedText30 = text;
        TextCodec.Text30 = TextCodec.DecodeText(text);
        text = "121 3 115 121 5 136 121 1 119 121 3 115 77 5 92 77 1 75 50 2 56 50 4 62 36 6 54 36 2 42 109 3 103 109 5 124 115 1 113 115 3 109";
        TextCodec.PackedText31 = text;
        TextCodec.Text31 = TextCodec.DecodeText(text);
        text = "69 3 63 60 4 72 99 5 114 101 1 101 56 2 62 58 4 70 105 5 120 111 1 109 55 2 61 16 4 28 99 5 114 97 1 95 117 3 111 103 5 118 52 2 58 58 4 70 16 6 34 97 1 95 55 2 61 50 4 62 16 6 34 105 1 103 103 3 97 55 4 67 111 5 126 57 2 63 101 3 95 50 4 62 29 6 47 16 2 22";
        TextCodec.PackedText32 = text;
        TextCodec.Text32 = TextCodec.DecodeText(text);
        text = "49 2 55 97 3 91 99 5 114 107 1 105 117 3 111 56 4 68";
        TextCodec.PackedText33 = text;
        TextCodec.Text33 = TextCodec.DecodeText(text);
        text = "0 2 6";
        TextCodec.PackedText34 = text;
        TextCodec.Text34 = TextCodec.DecodeText(text);
        text = "13 3 7 5 4 17";
        TextCodec.PackedText35 = text;
        TextCodec.Text35 = TextCodec.DecodeText(text);
        text = "42 2 48 57 4 69 97 5 112 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 29 4 41 16 6 34 91 1 89";
        TextCodec.PackedText36 = text;
        TextCodec.Text36 = TextCodec.DecodeText(text);
        text = "93 3 87 16 4 28";
        TextCodec.PackedText37 = text;
        TextCodec.Text37 = TextCodec.DecodeText(text);
        text = "77 3 71 105 5 120 115 1 113 115 3 109 105 5 120 55 2 61 103 3 97 16 4 28 109 5 124 97 1 95 105 3 103 54 4 66 16 6 34 51 2 57 105 3 103 54 4 66 101 5 116 47 1 45 51 2 57 111 3 105 54 4 66 50 6 68 101 1 101 57 2 63 29 4 41 16 6 34";
        TextCodec.PackedText38 = text;
        TextCodec.Text38 = TextCodec.DecodeText(text);
        text = "42 2 48 52 4 64 105 5 120 115 1 113 16 2 22 51 4 63 105 5 120 54 2 60 101 3 95 47 5 62 51 2 57 111 3 105 54 4 66 50 6 68 101 1 101 57 2 63 16 4 28 58 6 76 121 1 119 56 2 62 101 3 95 16 4 28 105 5 120 115 1 113 16 2 22 55 4 67 111 5 126 58 2 64 16 4 28 54 6 72 105 1 103 99 3 93 101 5 116 55 2 61 115 3 109 101 5 116 50 2 56 16 4 28 51 6 69 111 1 109 57 2 63 16 4 28 99 5 114 111 1 109 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 105 5 120 111 1 109 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText39 = text;
        TextCodec.Text39 = TextCodec.DecodeText(text);
        text = "83 3 77 83 5 98 71 1 69 34 2 40 97 3 91 58 4 70 97 5 112";
        TextCodec.PackedText40 = text;
        TextCodec.Text40 = TextCodec.DecodeText(text);
        text = "42 2 48 52 4 64 105 5 120 115 1 113 16 2 22 51 4 63 111 5 126 54 2 60 50 4 62 101 5 116 57 2 63 16 4 28 99 5 114 97 1 95 55 2 61 55 4 67 111 5 126 58 2 64 16 4 28 49 6 67 101 1 101 16 2 22 97 3 91 99 5 114 99 1 97 101 3 95 115 5 130 115 1 113 101 3 95 50 4 62 29 6 47 16 2 22";
        TextCodec.PackedText41 = text;
        TextCodec.Text41 = TextCodec.DecodeText(text);
        text = "83 3 77 58 4 70 97 5 112 57 2 63 58 4 70 16 6 34 51 2 57 111 3 105 54 4 66 50 6 68 101 1 101 57 2 63 99 3 93 111 5 126 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 105 5 120 111 1 109 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText42 = text;
        TextCodec.Text42 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41";
        TextCodec.PackedText43 = text;
        TextCodec.Text43 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41 16 2 22 35 4 47 111 5 126 54 2 60 50 4 62 101 5 116 57 2 63 99 3 93 111 5 126 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 105 5 120 111 1 109 55 2 61 16 4 28 51 6 69 97 1 95 105 3 103 54 4 66 101 5 116 50 2 56 23 4 35";
        TextCodec.PackedText44 = text;
        TextCodec.Text44 = TextCodec.DecodeText(text);
        text = "67 3 61 52 4 64 54 6 72 111 1 109 57 2 63";
        TextCodec.PackedText45 = text;
        TextCodec.Text45 = TextCodec.DecodeText(text);
        text = "67 3 61 111 5 126 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 101 5 116 50 2 56 16 4 28 51 6 69 111 1 109 54 2 60 50 4 62 101 5 116 57 2 63 16 4 28 50 6 68 97 1 95 58 2 64 97 3 91 16 4 28 111 5 126 51 2 57 29 4 41 16 6 34";
        TextCodec.PackedText46 = text;
        TextCodec.Text46 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41 51 2 57 105 3 103 55 4 67 105 5 120 115 1 113 52 2 58 101 3 95 50 4 62 16 6 34";
        TextCodec.PackedText47 = text;
        TextCodec.Text47 = TextCodec.DecodeText(text);
        text = "42 2 48 52 4 64 105 5 120 115 1 113 16 2 22 51 4 63 105 5 120 54 2 60 101 3 95 16 4 28 58 6 76 121 1 119 56 2 62 101 3 95 16 4 28 105 5 120 115 1 113 16 2 22 55 4 67 111 5 126 58 2 64 16 4 28 54 6 72 105 1 103 99 3 93 101 5 116 55 2 61 115 3 109 101 5 116 50 2 56 16 4 28 51 6 69 111 1 109 57 2 63 16 4 28 99 5 114 111 1 109 55 2 61 58 4 70 57 6 75 105 1 103 49 2 55 117 3 111 58 4 70 105 5 120 111 1 109 55 2 61 29 4 41 16 6 34";
        TextCodec.PackedText48 = text;
        TextCodec.Text48 = TextCodec.DecodeText(text);
        text = "16 2 22 49 4 61 121 5 136 58 2 64 101 3 95 115 5 130 16 2 22 111 3 105 51 4 63 16 6 34";
        TextCodec.PackedText49 = text;
        TextCodec.Text49 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 57 6 75 97 1 95 55 2 61 115 3 109 51 4 63 101 5 116 57 2 63 57 4 69 101 5 116 50 2 56 23 4 35 13 5 28 5 2 11 42 4 54 57 6 75 97 1 95 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 58 4 70 105 5 120 55 2 61 103 3 97 16 4 28";
        TextCodec.PackedText50 = text;
        TextCodec.Text50 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41";
        TextCodec.PackedText51 = text;
        TextCodec.Text51 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41";
        TextCodec.PackedText52 = text;
        TextCodec.Text52 = TextCodec.DecodeText(text);
        text = "42 2 48 57 4 69 97 5 112 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 29 4 41 16 6 34";
        TextCodec.PackedText53 = text;
        TextCodec.Text53 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 111 5 126 29 2 35 16 4 28";
        TextCodec.PackedText54 = text;
        TextCodec.Text54 = TextCodec.DecodeText(text);
        text = "41 2 47 101 3 95 58 4 70 57 6 75 97 1 95 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 29 4 41 16 6 34";
        TextCodec.PackedText55 = text;
        TextCodec.Text55 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 111 5 126 29 2 35 16 4 28";
        TextCodec.PackedText56 = text;
        TextCodec.Text56 = TextCodec.DecodeText(text);
        text = "95 3 89 49 4 61 97 5 112 107 1 105";
        TextCodec.PackedText57 = text;
        TextCodec.Text57 = TextCodec.DecodeText(text);
        text = "65 3 59 38 4 50 38 6 56";
        TextCodec.PackedText58 = text;
        TextCodec.Text58 = TextCodec.DecodeText(text);
        text = "25 2 31 34 4 46";
        TextCodec.PackedText59 = text;
        TextCodec.Text59 = TextCodec.DecodeText(text);
        text = "44 2 50 43 4 55";
        TextCodec.PackedText60 = text;
        TextCodec.Text60 = TextCodec.DecodeText(text);
        text = "38 2 44 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116 16 2 22 99 3 93 111 5 126 55 2 61 51 4 63 54 6 72 105 1 103 99 3 93 58 4 70 29 6 47 16 2 22 44 4 56 43 6 61 16 2 22 51 4 63 105 5 120 54 2 60 101 3 95 115 5 130 16 2 22 97 3 91 57 4 69 101 5 116 16 2 22 55 4 67 111 5 126 58 2 64 16 4 28 97 5 112 54 2 60 54 4 66 111 5 126 119 1 117 101 3 95 50 4 62 16 6 34 117 1 115 115 3 109 105 5 120 55 2 61 103 3 97 16 4 28 58 6 76 52 2 58 101 3 95 16 4 28 101 5 116 60 2 66 105 3 103 115 5 130 58 2 64 105 3 103 55 4 67 103 5 118 16 2 22 54 4 66 105 5 120 99 1 97 101 3 95 55 4 67 115 5 130 101 1 101 29 2 35";
        TextCodec.PackedText61 = text;
        TextCodec.Text61 = TextCodec.DecodeText(text);
        text = "38 2 44 105 3 103 99 5 114 101 1 101 55 2 61 115 3 109 101 5 116 16 2 22 99 3 93 111 5 126 55 2 61 51 4 63 54 6 72 105 1 103 99 3 93 58 4 70 29 6 47 16 2 22";
        TextCodec.PackedText62 = text;
        TextCodec.Text62 = TextCodec.DecodeText(text);
        text = "16 2 22 51 4 63 105 5 120 54 2 60 101 3 95 115 5 130 16 2 22 97 3 91 57 4 69 101 5 116 16 2 22 55 4 67 111 5 126 58 2 64 16 4 28 97 5 112 54 2 60 54 4 66 111 5 126 119 1 117 101 3 95 50 4 62 16 6 34 117 1 115 115 3 109 105 5 120 55 2 61 103 3 97 16 4 28 58 6 76 52 2 58 101 3 95 16 4 28 101 5 116 60 2 66 105 3 103 115 5 130 58 2 64 105 3 103 55 4 67 103 5 118 16 2 22 54 4 66 105 5 120 99 1 97 101 3 95 55 4 67 115 5 130 101 1 101 29 2 35";
        TextCodec.PackedText63 = text;
        TextCodec.Text63 = TextCodec.DecodeText(text);
        text = "67 3 61 111 5 126 56 2 62 121 3 115 16 4 28 51 6 69 105 1 103 54 2 60 101 3 95 115 5 130 16 2 22 35 3 29";
        TextCodec.PackedText64 = text;
        TextCodec.Text64 = TextCodec.DecodeText(text);
        text = "16 2 22 49 4 61 121 5 136 58 2 64 101 3 95 115 5 130 29 2 35";
        TextCodec.PackedText65 = text;
        TextCodec.Text65 = TextCodec.DecodeText(text);
        text = "16 2 22 51 4 63 57 6 75 111 1 109 109 3 103 16 4 28";
        TextCodec.PackedText66 = text;
        TextCodec.Text66 = TextCodec.DecodeText(text);
        text = "41 2 47 101 3 95 115 5 130 101 1 101 58 2 64 16 4 28 57 6 75 101 1 101 97 3 91 50 4 62 111 5 126 55 2 61 54 4 66 121 5 136 16 2 22 97 3 91 58 4 70 58 6 76 57 2 63 105 3 103 49 4 61 117 5 132 58 2 64 101 3 95 23 4 35";
        TextCodec.PackedText67 = text;
        TextCodec.Text67 = TextCodec.DecodeText(text);
        text = "16 2 22 49 4 61 121 5 136 58 2 64 101 3 95 115 5 130 16 2 22 111 3 105 51 4 63 16 6 34";
        TextCodec.PackedText68 = text;
        TextCodec.Text68 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 57 6 75 97 1 95 55 2 61 115 3 109 51 4 63 101 5 116 57 2 63 57 4 69 101 5 116 50 2 56 23 4 35 13 5 28 5 2 11 42 4 54 57 6 75 97 1 95 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 58 4 70 105 5 120 55 2 61 103 3 97 16 4 28";
        TextCodec.PackedText69 = text;
        TextCodec.Text69 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41";
        TextCodec.PackedText70 = text;
        TextCodec.Text70 = TextCodec.DecodeText(text);
        text = "23 2 29 23 4 35 23 6 41";
        TextCodec.PackedText71 = text;
        TextCodec.Text71 = TextCodec.DecodeText(text);
        text = "24 2 30 16 4 28 49 6 67 121 1 119 58 2 64 101 3 95 16 4 28 51 6 69 105 1 103 54 2 60 101 3 95 16 4 28 50 6 68 101 1 101 58 2 64 101 3 95 99 5 114 58 2 64 101 3 95 50 4 62 29 6 47";
        TextCodec.PackedText72 = text;
        TextCodec.Text72 = TextCodec.DecodeText(text);
        text = "41 2 47 101 3 95 58 4 70 57 6 75 97 1 95 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 16 4 28 51 6 69 105 1 103 54 2 60 101 3 95 29 4 41 16 6 34";
        TextCodec.PackedText73 = text;
        TextCodec.Text73 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 111 5 126 29 2 35 16 4 28";
        TextCodec.PackedText74 = text;
        TextCodec.Text74 = TextCodec.DecodeText(text);
        text = "34 2 40 101 3 95 54 4 66 101 5 116 58 2 64 101 3 95 16 4 28 51 6 69 105 1 103 54 2 60 101 3 95 29 4 41 16 6 34";
        TextCodec.PackedText75 = text;
        TextCodec.Text75 = TextCodec.DecodeText(text);
        text = "42 2 48 57 4 69 97 5 112 55 2 61 115 3 109 109 5 124 105 1 103 58 2 64 16 4 28 51 6 69 111 1 109 54 2 60 50 4 62 101 5 116 57 2 63 29 4 41 16 6 34";
        TextCodec.PackedText76 = text;
        TextCodec.Text76 = TextCodec.DecodeText(text);
        text = "16 2 22 58 4 70 111 5 126 29 2 35 16 4 28";
        TextCodec.PackedText77 = text;
        TextCodec.Text77 = TextCodec.DecodeText(text);
        text = "34 2 40 101 3 95 54 4 66 101 5 116 58 2 64 101 3 95 16 4 28 51 6 69 111 1 109 54 2 60 50 4 62 101 5 116 57 2 63 29 4 41 16 6 34";
        TextCodec.PackedText78 = text;
        TextCodec.Text78 = TextCodec.DecodeText(text);
        text = "39 2 45 111 3 105 16 4 28 51 6 69 111 1 109 54 2 60 50 4 62 101 5 116 57 2 63 16 4 28 50 6 68 101 1 101 54 2 60 101 3 95 58 4 70 105 5 120 111 1 109 55 2 61 16 4 28 111 5 126 51 2 57 29 4 41 16 6 34";
        TextCodec.PackedText79 = text;
        TextCodec.Text79 = TextCodec.DecodeText(text);
        text = "67 3 61 111 5 126 117 1 115 54 2 60 50 4 62 16 6 34 55 2 61 111 3 105 58 4 70 16 6 34 67 1 65 111 3 105 55 4 67 58 6 76 57 2 63 105 3 103 49 4 61 117 5 132 58 2 64 101 3 95 83 5 98 54 2 60 105 3 103 50 4 62 97 5 112 34 2 40 105 3 103 57 4 69 101 5 116 99 1 97 58 2 64 111 3 105 57 4 69 121 5 136 22 2 28 16 4 28 57 6 75 101 1 101 97 3 91 115 5 130 111 1 109 55 2 61 29 4 41";
        TextCodec.PackedText80 = text;
        TextCodec.Text80 = TextCodec.DecodeText(text);
        text = "85 3 79 56 4 68 50 6 68 97 1 95 58 2 64 101 3 95 23 4 35 50 6 68 97 1 95 58 2 64";
        TextCodec.PackedText81 = text;
        TextCodec.Text81 = TextCodec.DecodeText(text);
        text = "85 3 79 56 4 68 50 6 68 97 1 95 58 2 64 101 3 95 23 4 35 50 6 68 97 1 95 58 2 64";
        TextCodec.PackedText82 = text;
        TextCodec.Text82 = TextCodec.DecodeText(text);
    }

    public static string DecodeText(string packed)
    {
        string s = string.Empty;
        // This value is only ever used through Math.Round, which gives 3. Changing it to anything
        // that still rounds to 3 leaves the output unchanged.
        double num = 3.1415;
        // Splits on single spaces only. Two spaces in a row produce an empty token, which shifts
        // every later group and makes the conversions fail.
        string[] array = packed.Split(new char[] { ' ' });
        // GetUpperBound(0) is the last index, so the loop test uses <= rather than <.
        int upperBound = array.GetUpperBound(0);
        // Under checked arithmetic, an integer product or cast that overflows throws
        // OverflowException instead of wrapping. The base + 255 sum is explicitly unchecked, but
        // that sum is a double and cannot wrap anyway.
        checked
        {
            // Steps one whole group at a time. Index i is the base value, i + 1 the parity
            // selector and i + 2 the branch selector.
            for (int i = 0; i <= upperBound; i += 3)
            {
                // The year and month terms cancel. Dividing and then multiplying by the current
                // year, and multiplying and then dividing by the current month, leaves the same
                // value on each side. The clock therefore does not change the result. The test
                // reduces to third / 3 == 11 * 3, which holds only when the third token is 99. For
                // example, a third token of 99 gives 99 / 3 = 33 on the left and 11 * 3 = 33 on
                // the right, so the first branch runs. Any other third token takes the else
                // branch. The third token only picks the branch and never enters the character
                // value.
                if ((double)Conversions.ToInteger(array[i + 2]) / (double)((int)Math.Round(num)) / (double)DateAndTime.Year(DateAndTime.Now) * (double)DateAndTime.Year(DateAndTime.Now) == 11.0 * (double)((int)Math.Round(num)) * (double)DateAndTime.Month(DateAndTime.Now) / (double)DateAndTime.Month(DateAndTime.Now))
                {
                    // First branch: the character code is (base + 255) * factor, passed to ChrW as
                    // a UTF-16 code unit. For example, a base of 10 with an odd selector gives 265
                    // * 1 = 265. With an even selector it gives 265 * 2 = 530. The double sum is
                    // rounded back to an integer before the multiply. ChrW rejects codes outside
                    // -32768 to 65535.
                    s += Conversions.ToString(Strings.ChrW((int)Math.Round(unchecked(Conversions.ToDouble(array[i]) + 255.0)) * TextCodec.EvenOddFactor(Conversions.ToInteger(array[i + 1]))));
                }
                else
                {
                    // Else branch: the code is base * factor, passed to Chr. For example, a base
                    // of 40 with a parity selector of 3 (odd, factor 1) gives 40. A selector of 4
                    // (even, factor 2) gives 80. Chr maps codes above 127 through the current ANSI
                    // code page. The same packed input can therefore give different text on
                    // machines with different code pages. Chr also rejects values outside -32768
                    // to 65535.
                    s += Conversions.ToString(Strings.Chr(Conversions.ToInteger(array[i]) * TextCodec.EvenOddFactor(Conversions.ToInteger(array[i + 1]))));
                }
            }
            // Builds the result by string concatenation, one character per group. The cost grows
            // with the square of the group count, which is small for constants of this size.
            return s;
        }
    }

    /// <summary>
    /// Returns 2 when the value is even and 1 when it is odd. For an odd value, value / 2 ends in
    /// .5, and no rounded integer can equal it. For example, 3 / 2 = 1.5 and Math.Round gives 2, so
    /// 1.5 != 2 and the result is 1. With 4 / 2 = 2 the two sides are equal, so the result is 2.
    /// Negative even values and zero also give 2.
    /// </summary>
    public static int EvenOddFactor(int value)
    {
        // IIf evaluates both 2 and 1 before choosing. It returns an Object, which ToInteger
        // converts back to int. The checked cast cannot overflow for any int input.
        return Conversions.ToInteger(Interaction.IIf((double)value / 2.0 == (double)checked((int)Math.Round((double)value / 2.0)), 2, 1));
    }
}
