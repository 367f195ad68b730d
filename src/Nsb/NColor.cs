using System;

namespace Nsb {
    /// <summary>
    /// A CSS colour: red, green, blue (0-255) and alpha (0-1).
    /// </summary>
    public class NColor {
        int R, G, B;
        double A = 1;

        /// <summary>
        /// Reads "#rgb", "#rrggbb", "rgb(r, g, b)", "rgba(r, g, b, a)" or "transparent"; returns
        /// this.
        /// </summary>
        public NColor Parse(string color) {
            string c = color.Trim().ToLowerCase();
            if (c == "transparent") {
                R = G = B = 0;
                A = 0;
            }
            else if (c.StartsWith("#")) {
                string hex = c.Substr(1);
                if (hex.Length == 3)
                    hex = (string)Script.Literal("{0}.replace(/(.)/g, '$1$1')", hex);
                R = (int)Script.Literal("parseInt({0}.substr(0, 2), 16)", hex);
                G = (int)Script.Literal("parseInt({0}.substr(2, 2), 16)", hex);
                B = (int)Script.Literal("parseInt({0}.substr(4, 2), 16)", hex);
                A = 1;
            }
            else {
                string[] n = (string[])Script.Literal(@"{0}.replace(/^rgba?\(|\)$/g, '').split(',')", c);
                R = Number.ParseInt(n[0]);
                G = Number.ParseInt(n[1]);
                B = Number.ParseInt(n[2]);
                A = n.Length > 3 ? Number.ParseDouble(n[3]) : 1;
            }
            return this;
        }

        /// <summary>
        /// "#rrggbb" (alpha dropped); a fully transparent colour gives "transparent", since no
        /// "#rrggbb" value is see-through.
        /// </summary>
        public string ToHex() {
            if (A == 0)
                return "transparent";
            return "#" + Hex2(R) + Hex2(G) + Hex2(B);
        }

        /// <summary>
        /// The colour as PHP integer text "0xRRGGBB" (alpha dropped), e.g. "0xFF8000".
        /// </summary>
        public string ToPhp() {
            return "0x" + (string)Script.Literal("({0}).toUpperCase()", Hex2(R) + Hex2(G) + Hex2(B));
        }

        static string Hex2(int v) {
            return (string)Script.Literal("('0' + {0}.toString(16)).substr(-2)", v);
        }
    }
}
