using System;
using System.Collections.ObjectModel;

namespace MonolithCore
{
	public class FunctionFormula
	{

		public static ObservableCollection<FunctionFormula> Formulas;

		static FunctionFormula()
		{
			Formulas = new ObservableCollection<FunctionFormula>();

			Formulas.Add(new FunctionFormula(
				/*Name*/	"Gyroid",
				/*Formula*/ "sin(u*fx:(1,0,10))*cos(v*fy:(1,0,10))+sin(v*fy)*cos(w*fz:(1,0,10))+sin(w*fz)*cos(u*fx)",
				/*Description*/ "gyroid",
				MonolithLib.CRange3.CreateCubicRange(2.0 * Math.PI)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Schwartz",
				/*Formula*/ "cos(u*fx:(4,0,10)) + cos(v*fy:(4,0,10)) + cos(w*fz:(4,0,10))",
				/*Description*/ "schwartz",
				MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Scherk",
				/*Formula*/ "atan(exp(w)*cos(v)-cos(x))",
				/*Description*/ "scherk",
                MonolithLib.CRange3.CreateCubicCenteredRange(5.0)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Checker",
				/*Formula*/ "sin(u*fx:(1,0,10))*sin(v*fy:(1,0,10))*sin(w*fz:(1,0,10))",
				/*Description*/ "checker",
				MonolithLib.CRange3.CreateCubicRange(2.0 * Math.PI)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Conic angle",
				/*Formula*/ "sin(theta)*phi",
				/*Description*/ "Conic angle",
                MonolithLib.CRange3.CreateCubicCenteredRange(2.0)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Spherical sectors",
				/*Formula*/ " sin(f1:(3,0,10)*theta)*sin(f2:(3,0,10)*phi)*cos(fr:(3,0,10)*ruv)",
				/*Description*/ "Spherical sectors",
                MonolithLib.CRange3.CreateCubicCenteredRange(2.0)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Cage",
				/*Formula*/ "sin(u*fx:(1,0,10))*sin(v*fy:(1,0,10))*sin(r*fr:(1,0,10))",
				/*Description*/ "Cage",
				MonolithLib.CRange3.CreateCubicRange(2.0 * Math.PI)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Drope",
				/*Formula*/ "1-(w/fz:(1,0,5) - 4*u*exp(-(u*fx:(2,0,10))^2-(v*fy:(2,0,10))^2))",
				/*Description*/ "drope",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Sinus",
				/*Formula*/ "1-(sin(pi*(u^2+v^2))/2 +w/fz:(0.5,0,1))",
				/*Description*/ "sinus",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Torus",
				/*Formula*/ "-((sqrt(u*u*fx:(25,0,50)+v*v*fy:(25,0,50))-3)^2 + w*w*fz:(25,0,50))",
				/*Description*/ "torus",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Diamand",
				/*Formula*/ "sin(u*fu:(4,0,10)) *sin(v*fv:(4,0,10)) *sin(w*fw:(4,0,10)) +sin(u*fu:(4,0,10)) * cos(v*fv:(4,0,10)) * cos(w*fw:(4,0,10)) +cos(u*fu:(4,0,10)) * sin(v*fv:(4,0,10)) * cos(w*fw:(4,0,10)) + cos(u*fu:(4,0,10)) * cos(v*fv:(4,0,10)) * sin(w*fw:(4,0,10))",
				/*Description*/ "diamand",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Holes",
				/*Formula*/ "sin(t:(4,0,8)*u*fx:(2,0,4)) + sin(t:(4,0,8)*v*fy:(2,0,4)) + sin(t:(4,0,8)*w*fz:(2,0,4)) + t:(4,0,8)*u*fx:(2,0,4)*v*fy:(2,0,4)*w*fz:(2,0,4)",
				/*Description*/ "holes",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Spiral",
				/*Formula*/ "-(w*w*fz:(2,0,10)) - sin((sqrt((u*u*fx:(5,0,50))+(v*v*fy:(5,0,50))) - 0.5*atan2(v,u)))^2",
				/*Description*/ "spiral",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.1)
				)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Barth Decic",
				/*Formula*/ "atan((g:(1,0,3))^2*(-g^2 + u^2 + v^2 + w^2)^2* (u^2 + v^2 + w^2 + g^2*(-2 + f:(1.618034,1,2)))^2*(3 + 5*f) +  8*(u - v - w)*(u + v - w)*(u - v + w)*(u + v + w)*(w^2 - u^2*f^4)* (u^2 - v^2*f^4)*(v^2 - w^2*f^4))",
				/*Description*/ "Barth decic",
				// Formula source: https://www.wolframalpha.com/input/?i=implicit+surface+y%5E2*(x%5E2+%2B+z%5E2)+%2B+g%5E2*(x%5E2+%2B+y%5E2+%2B+z%5E2+-+1)%5E2(x%5E2+%2B+y%5E2+%2B+z%5E2%2Bg%5E2*(y%5E2+%2B+z%5E2+%2B+f%5E2*x%5E2+-+2))%5E2(1+%2B+5*f*f)%3D(x%5E2+-+y%5E2+-+z%5E2)+*+(y%5E2+-+z%5E2+-+x%5E2)+*(z%5E2+-+x%5E2-+y%5E2)+*(x%5E2+%2B+y%5E2+%2B+z%5E2) 
                MonolithLib.CRange3.CreateCubicCenteredRange(2.0)
                )
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Chair Surface",
				/*Formula*/ "-((u^2+v^2+w^2-(a:(0.95,0,2))*(k:(5, 0, 10))^2)^2-(b:(0.8,0,2))*((w-k)^2-2*u^2)*((w+k)^2-2*v^2))",	// good with (k:(1,0,5))
                /*Description*/ "Chair Surface",
                MonolithLib.CRange3.CreateCubicCenteredRange(5.0)
        	)
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"Enneper",
				/*Formula*/ "(((v^2 - u^2)/(2*w)) + (2*w^2)/9 + 2/3)^3 -6*(((v^2 - u^2)/(4*w)) - (u^2 + v^2 + (8*w^2)/9)/4 + 2/9)^2",
				/*Description*/ "Enneper",
                MonolithLib.CRange3.CreateCubicCenteredRange(5.0)
            )
			);
			Formulas.Add(new FunctionFormula(
				/*Name*/	"heart",
				/*Formula*/ "(u^2 + 2.25*v^2 + w^2 - 1)^3 - u^2*w^3 - 0.1125*v^2*w^3",
				/*Description*/ "heart",
                MonolithLib.CRange3.CreateCubicCenteredRange(1.2)
            )
			);
		}

		public string Name = "null";
		public string Formula = "0.0";
		public string Description = "the null function";
		public MonolithLib.CRange3 UVWRange = new MonolithLib.CRange3(0.0, 1.0, 0.0, 1.0, 0.0, 1.0);

        public FunctionFormula(string _name, string _formula, string _description, double _u0 = 0.0, double _u1 = 1.0, double _v0 = 0.0, double _v1 = 1.0, double _w0 = 0.0, double _w1 = 1.0)
		{
			Name = _name;
			Formula = _formula;
			Description = _description;
			UVWRange.Set(_u0, _u1, _v0, _v1, _w0, _w1);
		}
		public FunctionFormula(string _name, string _formula, string _description, MonolithLib.CRange3 range)
		{
			Name = _name;
			Formula = _formula;
			Description = _description;
			UVWRange = range;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
