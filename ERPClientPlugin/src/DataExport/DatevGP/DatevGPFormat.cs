/*
 * Describes the column layout of one export record for a business-partner entry as an ordered list
 * of field definitions. Only a few positions carry data, such as account number, name, address,
 * contact, bank and client details, each read from a DatevGP object through a lambda. All other
 * positions are DummyFieldDefinition entries that fill the slots between them. The class adds no
 * state of its own and only overrides ValueFields from DatevProCommon, so whatever in the base
 * type or its callers walks this list decides how the values are written out.
 */
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;
using System.Collections.Generic;
using System.Windows.Media.TextFormatting;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevGP
{
    /// <summary>
    /// Inherits from DatevProCommon and supplies only the record's column list; every value lambda
    /// in that list expects its argument to be a DatevGP, reached with an as-cast.
    /// </summary>
    class DatevGPFormat : DatevProCommon
    {
        /// <summary>
        /// Delegates straight to the base constructor; no fields of this class need setting up,
        /// because the column list is built on demand by ValueFields.
        /// </summary>
        public DatevGPFormat() : base() { }

        /// <summary>
        /// Being expression-bodied, this builds a brand-new list on every read, so changes a caller
        /// makes to the returned list are gone at the next access. Order is the layout: the
        /// trailing numbers are each entry's one-based position, so inserting or removing an entry
        /// shifts every later column, including the data columns 99, 102 and 220. Name is split by
        /// NaturalPerson: when true, column 2 yields an empty string and column 4 yields Name; when
        /// false, the reverse. Column 7 yields 1 for a natural person and 2 otherwise; with a
        /// non-DatevGP argument, column 2 yields null and column 4 an empty string.
        /// </summary>
        public override List<FieldDefinitionBase> ValueFields => new List<FieldDefinitionBase>
        {
            new TextFieldDefinition(w.bcm(-643516915), (a) => ((a as DatevGP).AccountNo), 9, false), //1
            new TextFieldDefinition(w.bcm(-643522573), (a) => ((a as DatevGP)?.NaturalPerson == true ? string.Empty : (a as DatevGP)?.Name), 50, true),   //2
            new DummyFieldDefinition(w.bcm(-643522600), true), //3
            new TextFieldDefinition(w.bcm(-643522625), (a) => ((a as DatevGP)?.NaturalPerson == true ? (a as DatevGP)?.Name : string.Empty), 30, true),  // 4
            new DummyFieldDefinition(w.bcm(-643522687), true), // 5
            new DummyFieldDefinition(w.bcm(-643522732), true), // 6
            new NumberFieldDefinition(w.bcm(-643522756), (a) => (a as DatevGP).NaturalPerson ? 1 : 2, 2, true),  // 7
            new TextFieldDefinition(w.bcm(-643522776), (a) => (a as DatevGP).ShortName, 15, true),  // 8
            new TextFieldDefinition(w.bcm(-643522810), (a) => (a as DatevGP).VatCountry, 2, true),  // 9
            new TextFieldDefinition(w.bcm(-643523329), (a) => (a as DatevGP).VatID, 13, true),  // 10
            new DummyFieldDefinition(w.bcm(-643523348), true), // 11
            new DummyFieldDefinition(w.bcm(-643523373), true), // 12
            new DummyFieldDefinition(w.bcm(-643523382), true), // 13
            new DummyFieldDefinition(w.bcm(-643523419), true), // 14
            new DummyFieldDefinition(w.bcm(-643523439), true), // 15
            new TextFieldDefinition(w.bcm(-643523455), (a) => (a as DatevGP).Street, 36, true),  // 16
            new TextFieldDefinition(w.bcm(-643523468), (a) => (a as DatevGP).Postfach, 10, true), // 17
            new TextFieldDefinition(w.bcm(-643523483), (a) => (a as DatevGP).Zip, 10, true), // 18
            new TextFieldDefinition(w.bcm(-643523498), (a) => (a as DatevGP).City, 30, true), // 19
            new TextFieldDefinition(w.bcm(-643521404), (a) => (a as DatevGP).Country, 2, true), // 20
            new DummyFieldDefinition(w.bcm(-643523496), true), // 21
            new DummyFieldDefinition(w.bcm(-643523532), true), // 22
            new DummyFieldDefinition(w.bcm(-643523551), true), // 23
            new DummyFieldDefinition(w.bcm(-643523560), true), // 24
            new DummyFieldDefinition(w.bcm(-643523080), true), // 25
            new DummyFieldDefinition(w.bcm(-643523112), false), // 26
            new DummyFieldDefinition(w.bcm(-643523142), false), // 27
            new DummyFieldDefinition(w.bcm(-643523171), false), // 28
            new TextFieldDefinition(w.bcm(-643523212), (a) => (a as DatevGP).Phone, 60, true),  // 29
            new DummyFieldDefinition(w.bcm(-643523206), true), // 30
            new DummyFieldDefinition(w.bcm(-643523236), true), // 31
            new DummyFieldDefinition(w.bcm(-643523267), true), // 32
            new TextFieldDefinition(w.bcm(-643523312), (a) => (a as DatevGP).Mail, 60, true),  // 33
            new DummyFieldDefinition(w.bcm(-643523321), true), // 34
            new DummyFieldDefinition(w.bcm(-643523842), true), // 35
            new DummyFieldDefinition(w.bcm(-643523857), true), // 36
            new TextFieldDefinition(w.bcm(-643523904), (a) => (a as DatevGP).Fax, 60, true),  // 37
            new DummyFieldDefinition(w.bcm(-643523894), true), // 38
            new DummyFieldDefinition(w.bcm(-643523936), true), // 39
            new DummyFieldDefinition(w.bcm(-643523951), true), // 40
            new DummyFieldDefinition(w.bcm(-643523980), true), // 41
            new TextFieldDefinition(w.bcm(-643523997), (a) => (a as DatevGP).BankName, 30, true),  // 42
            new DummyFieldDefinition(w.bcm(-643524005), true), // 43
            new DummyFieldDefinition(w.bcm(-643524046), true), // 44
            new TextFieldDefinition(w.bcm(-643524076), (a) => (a as DatevGP).IBAN, 34, true),  // 45
            new DummyFieldDefinition(w.bcm(-643521006), true), // 46
            new TextFieldDefinition(w.bcm(-643524089), (a) => (a as DatevGP).Swift, 11, true),  // 47
            new DummyFieldDefinition(w.bcm(-643523600), true), // 48
            new DummyFieldDefinition(w.bcm(-643523606), false), // 49
            new DummyFieldDefinition(w.bcm(-643523640), false), // 50
            new DummyFieldDefinition(w.bcm(-643523665), false), // 51
            new DummyFieldDefinition(w.bcm(-643523710), true), // 52
            new DummyFieldDefinition(w.bcm(-643523719), true), // 53
            new DummyFieldDefinition(w.bcm(-643523759), true), // 54
            new DummyFieldDefinition(w.bcm(-643523768), true), // 55
            new DummyFieldDefinition(w.bcm(-643523806), true), // 56
            new DummyFieldDefinition(w.bcm(-643521006), true), // 57
            new DummyFieldDefinition(w.bcm(-643523811), true), // 58
            new DummyFieldDefinition(w.bcm(-643523826), true), // 59
            new DummyFieldDefinition(w.bcm(-643524384), false), // 60
            new DummyFieldDefinition(w.bcm(-643524410), false), // 61
            new DummyFieldDefinition(w.bcm(-643524443), false), // 62
            new DummyFieldDefinition(w.bcm(-643524456), true), // 63
            new DummyFieldDefinition(w.bcm(-643524489), true), // 64
            new DummyFieldDefinition(w.bcm(-643524497), true), // 65
            new DummyFieldDefinition(w.bcm(-643524538), true), // 66
            new DummyFieldDefinition(w.bcm(-643524552), true), // 67
            new DummyFieldDefinition(w.bcm(-643521006), true), // 68
            new DummyFieldDefinition(w.bcm(-643524565), true), // 69
            new DummyFieldDefinition(w.bcm(-643524604), true), // 70
            new DummyFieldDefinition(w.bcm(-643524098), false), // 71
            new DummyFieldDefinition(w.bcm(-643524132), false), // 72
            new DummyFieldDefinition(w.bcm(-643524173), false), // 73
            new DummyFieldDefinition(w.bcm(-643524202), true), // 74
            new DummyFieldDefinition(w.bcm(-643524211), true), // 75
            new DummyFieldDefinition(w.bcm(-643524251), true), // 76
            new DummyFieldDefinition(w.bcm(-643524260), true), // 77
            new DummyFieldDefinition(w.bcm(-643524298), true), // 78
            new DummyFieldDefinition(w.bcm(-643521006), true), // 79
            new DummyFieldDefinition(w.bcm(-643524319), true), // 80
            new DummyFieldDefinition(w.bcm(-643524334), true), // 81
            new DummyFieldDefinition(w.bcm(-643524876), false), // 82
            new DummyFieldDefinition(w.bcm(-643524886), false), // 83
            new DummyFieldDefinition(w.bcm(-643524919), false), // 84
            new DummyFieldDefinition(w.bcm(-643524948), true), // 85
            new DummyFieldDefinition(w.bcm(-643524965), true), // 86
            new DummyFieldDefinition(w.bcm(-643525005), true), // 87
            new DummyFieldDefinition(w.bcm(-643525014), true), // 88
            new DummyFieldDefinition(w.bcm(-643525044), true), // 89
            new DummyFieldDefinition(w.bcm(-643521006), true), // 90
            new DummyFieldDefinition(w.bcm(-643525057), true), // 91
            new DummyFieldDefinition(w.bcm(-643525080), true), // 92
            new DummyFieldDefinition(w.bcm(-643525118), false), // 93
            new DummyFieldDefinition(w.bcm(-643524640), false), // 94
            new DummyFieldDefinition(w.bcm(-643524665), false), // 95
            new DummyFieldDefinition(w.bcm(-643521006), false), // 96
            new DummyFieldDefinition(w.bcm(-643524678), true), // 97
            new DummyFieldDefinition(w.bcm(-643524716), true), // 98
            new TextFieldDefinition(w.bcm(-643524729), (a) => (a as DatevGP).ClientNumber, 15, true),  // 99
            new DummyFieldDefinition(w.bcm(-643524752), true), // 100
            new DummyFieldDefinition(w.bcm(-643524755), false), // 101
            new TextFieldDefinition(w.bcm(-643524781), (a) => (a as DatevGP).ContactPerson, 40, true),  // 102
            new DummyFieldDefinition(w.bcm(-643524791), true), // 103
            new DummyFieldDefinition(w.bcm(-643524807), true), // 104
            new DummyFieldDefinition(w.bcm(-643524844), false), // 105
            new DummyFieldDefinition(w.bcm(-643524864), false), // 106
            new DummyFieldDefinition(w.bcm(-643525390), false), // 107
            new DummyFieldDefinition(w.bcm(-643525398), false), // 108
            new DummyFieldDefinition(w.bcm(-643525426), false), // 109
            new DummyFieldDefinition(w.bcm(-643525466), false), // 110
            new DummyFieldDefinition(w.bcm(-643525502), false), // 111
            new DummyFieldDefinition(w.bcm(-643525524), false), // 112
            new DummyFieldDefinition(w.bcm(-643525555), false), // 113
            new DummyFieldDefinition(w.bcm(-643525597), false), // 114
            new DummyFieldDefinition(w.bcm(-643525632), false), // 115
            new DummyFieldDefinition(w.bcm(-643525146), false), // 116
            new DummyFieldDefinition(w.bcm(-643525172), false), // 117
            new DummyFieldDefinition(w.bcm(-643525203), false), // 118
            new DummyFieldDefinition(w.bcm(-643525245), false), // 119
            new DummyFieldDefinition(w.bcm(-643525280), false), // 120
            new DummyFieldDefinition(w.bcm(-643525306), false), // 121
            new DummyFieldDefinition(w.bcm(-643525324), false), // 122
            new DummyFieldDefinition(w.bcm(-643525338), false), // 123
            new DummyFieldDefinition(w.bcm(-643525359), false), // 124
            new DummyFieldDefinition(w.bcm(-643525376), false), // 125
            new DummyFieldDefinition(w.bcm(-643525901), false), // 126
            new DummyFieldDefinition(w.bcm(-643525912), false), // 127
            new DummyFieldDefinition(w.bcm(-643525951), false), // 128
            new DummyFieldDefinition(w.bcm(-643525965), false), // 129
            new DummyFieldDefinition(w.bcm(-643525970), false), // 130
            new DummyFieldDefinition(w.bcm(-643526011), false), // 131
            new DummyFieldDefinition(w.bcm(-643526032), false), // 132
            new DummyFieldDefinition(w.bcm(-643526033), true), // 133
            new DummyFieldDefinition(w.bcm(-643521006), true), // 134
            new DummyFieldDefinition(w.bcm(-643526055), false), // 135
            new DummyFieldDefinition(w.bcm(-643526091), true), // 136
            new DummyFieldDefinition(w.bcm(-643526112), true), // 137
            new DummyFieldDefinition(w.bcm(-643526116), true), // 138
            new DummyFieldDefinition(w.bcm(-643526136), true), // 139
            new DummyFieldDefinition(w.bcm(-643525660), true), // 140
            new DummyFieldDefinition(w.bcm(-643525680), true), // 141
            new DummyFieldDefinition(w.bcm(-643525684), true), // 142
            new DummyFieldDefinition(w.bcm(-643525704), true), // 143
            new DummyFieldDefinition(w.bcm(-643525740), true), // 144
            new DummyFieldDefinition(w.bcm(-643525760), true), // 145
            new DummyFieldDefinition(w.bcm(-643525764), true), // 146
            new DummyFieldDefinition(w.bcm(-643525781), true), // 147
            new DummyFieldDefinition(w.bcm(-643525818), true), // 148
            new DummyFieldDefinition(w.bcm(-643525827), true), // 149
            new DummyFieldDefinition(w.bcm(-643525848), true), // 150
            new DummyFieldDefinition(w.bcm(-643525881), true), // 151
            new DummyFieldDefinition(w.bcm(-643526414), true), // 152
            new DummyFieldDefinition(w.bcm(-643526458), true), // 153
            new DummyFieldDefinition(w.bcm(-643526493), true), // 154
            new DummyFieldDefinition(w.bcm(-643526525), true), // 155
            new DummyFieldDefinition(w.bcm(-643526547), true), // 156
            new DummyFieldDefinition(w.bcm(-643526581), true), // 157
            new DummyFieldDefinition(w.bcm(-643526610), true), // 158
            new DummyFieldDefinition(w.bcm(-643526644), true), // 159
            new DummyFieldDefinition(w.bcm(-643526187), true), // 160
            new DummyFieldDefinition(w.bcm(-643526221), true), // 161
            new DummyFieldDefinition(w.bcm(-643526260), true), // 162
            new DummyFieldDefinition(w.bcm(-643526311), false), // 163
            new DummyFieldDefinition(w.bcm(-643526355), false), // 164
            new DummyFieldDefinition(w.bcm(-643526927), true), // 165
            new DummyFieldDefinition(w.bcm(-643526932), true), // 166
            new DummyFieldDefinition(w.bcm(-643526972), true), // 167
            new DummyFieldDefinition(w.bcm(-643526977), true), // 168
            new DummyFieldDefinition(w.bcm(-643527023), true), // 169
            new DummyFieldDefinition(w.bcm(-643521006), true), // 170
            new DummyFieldDefinition(w.bcm(-643527040), true), // 171
            new DummyFieldDefinition(w.bcm(-643527043), true), // 172
            new DummyFieldDefinition(w.bcm(-643527081), false), // 173
            new DummyFieldDefinition(w.bcm(-643527115), false), // 174
            new DummyFieldDefinition(w.bcm(-643527128), false), // 175
            new DummyFieldDefinition(w.bcm(-643527153), true), // 176
            new DummyFieldDefinition(w.bcm(-643526662), true), // 177
            new DummyFieldDefinition(w.bcm(-643526702), true), // 178
            new DummyFieldDefinition(w.bcm(-643526731), true), // 179
            new DummyFieldDefinition(w.bcm(-643526737), true), // 180
            new DummyFieldDefinition(w.bcm(-643521006), true), // 181
            new DummyFieldDefinition(w.bcm(-643526754), true), // 182
            new DummyFieldDefinition(w.bcm(-643526773), true), // 183
            new DummyFieldDefinition(w.bcm(-643526803), false), // 184
            new DummyFieldDefinition(w.bcm(-643526845), false), // 185
            new DummyFieldDefinition(w.bcm(-643526874), false), // 186
            new DummyFieldDefinition(w.bcm(-643526907), true), // 187
            new DummyFieldDefinition(w.bcm(-643527440), true), // 188
            new DummyFieldDefinition(w.bcm(-643527448), true), // 189
            new DummyFieldDefinition(w.bcm(-643527485), true), // 190
            new DummyFieldDefinition(w.bcm(-643527515), true), // 191
            new DummyFieldDefinition(w.bcm(-643521006), true), // 192
            new DummyFieldDefinition(w.bcm(-643527532), true), // 193
            new DummyFieldDefinition(w.bcm(-643527551), true), // 194
            new DummyFieldDefinition(w.bcm(-643527557), false), // 195
            new DummyFieldDefinition(w.bcm(-643527591), false), // 196
            new DummyFieldDefinition(w.bcm(-643527620), false), // 197
            new DummyFieldDefinition(w.bcm(-643527661), true), // 198
            new DummyFieldDefinition(w.bcm(-643527666), true), // 199
            new DummyFieldDefinition(w.bcm(-643527194), true), // 200
            new DummyFieldDefinition(w.bcm(-643527207), true), // 201
            new DummyFieldDefinition(w.bcm(-643527245), true), // 202
            new DummyFieldDefinition(w.bcm(-643521006), true), // 203
            new DummyFieldDefinition(w.bcm(-643527262), true), // 204
            new DummyFieldDefinition(w.bcm(-643527265), true), // 205
            new DummyFieldDefinition(w.bcm(-643527311), false), // 206
            new DummyFieldDefinition(w.bcm(-643527337), false), // 207
            new DummyFieldDefinition(w.bcm(-643527350), false), // 208
            new DummyFieldDefinition(w.bcm(-643527383), true), // 209
            new DummyFieldDefinition(w.bcm(-643527417), true), // 210
            new DummyFieldDefinition(w.bcm(-643527938), true), // 211
            new DummyFieldDefinition(w.bcm(-643527984), true), // 212
            new DummyFieldDefinition(w.bcm(-643528011), true), // 213
            new DummyFieldDefinition(w.bcm(-643521006), true), // 214
            new DummyFieldDefinition(w.bcm(-643528025), true), // 215
            new DummyFieldDefinition(w.bcm(-643528045), true), // 216
            new DummyFieldDefinition(w.bcm(-643528076), false), // 217
            new DummyFieldDefinition(w.bcm(-643528107), false), // 218
            new DummyFieldDefinition(w.bcm(-643528117), false), // 219
            new TextFieldDefinition(w.bcm(-643528151), (a) => (a as DatevGP).NoForeign, 15, true),  // 220
            new DummyFieldDefinition(w.bcm(-643528192), false), // 221
            new DummyFieldDefinition(w.bcm(-643527696), true), // 222
            new DummyFieldDefinition(w.bcm(-643527721), true), // 223
            new DummyFieldDefinition(w.bcm(-643527734), true), // 224
            new DummyFieldDefinition(w.bcm(-643527767), true), // 225
            new DummyFieldDefinition(w.bcm(-643527796), true), // 226
            new DummyFieldDefinition(w.bcm(-643527837), true), // 227
            new DummyFieldDefinition(w.bcm(-643527866), true), // 228
            new DummyFieldDefinition(w.bcm(-643527899), true), // 229
            new DummyFieldDefinition(w.bcm(-643527912), true), // 230
            new DummyFieldDefinition(w.bcm(-643528449), true), // 231
            new DummyFieldDefinition(w.bcm(-643528483), false), // 232
            new DummyFieldDefinition(w.bcm(-643528528), false), // 233
            new DummyFieldDefinition(w.bcm(-643528529), false), // 234
            new DummyFieldDefinition(w.bcm(-643528573), false), // 235
            new DummyFieldDefinition(w.bcm(-643528582), false), // 236
            new DummyFieldDefinition(w.bcm(-643528611), false), // 237
            new DummyFieldDefinition(w.bcm(-643528626), false), // 238
            new DummyFieldDefinition(w.bcm(-643528645), false), // 239
            new DummyFieldDefinition(w.bcm(-643528684), false), // 240
            new DummyFieldDefinition(w.bcm(-643528695), false), // 241
            new DummyFieldDefinition(w.bcm(-643528224), false), // 242
            new DummyFieldDefinition(w.bcm(-643528229), false), // 243
            new DummyFieldDefinition(w.bcm(-643528270), false), // 244
            new DummyFieldDefinition(w.bcm(-643528298), false), // 245
            new DummyFieldDefinition(w.bcm(-643528315), false), // 246
            new DummyFieldDefinition(w.bcm(-643528355), false), // 247
            new DummyFieldDefinition(w.bcm(-643528402), false), // 248
            new DummyFieldDefinition(w.bcm(-643528966), false), // 249
            new DummyFieldDefinition(w.bcm(-643529013), false), // 250
            new DummyFieldDefinition(w.bcm(-643529067), false), // 251
            new DummyFieldDefinition(w.bcm(-643529081), false), // 252
            new DummyFieldDefinition(w.bcm(-643529103), false), // 253
            new DummyFieldDefinition(w.bcm(-643529117), false)  // 254
        };

    }
}
