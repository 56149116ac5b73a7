using System;
using Smile;

// Rain makes the grass wet more often than not; the grass is seen wet: how likely is rain now?
Network net = new Network();
int rain = net.AddNode(Network.NodeType.Cpt);
net.SetNodeId(rain, "Rain");
net.SetOutcomeId(rain, 0, "Yes");
net.SetOutcomeId(rain, 1, "No");
net.SetNodeDefinition(rain, new[] { 0.2, 0.8 });
int grass = net.AddNode(Network.NodeType.Cpt);
net.SetNodeId(grass, "WetGrass");
net.SetOutcomeId(grass, 0, "Wet");
net.SetOutcomeId(grass, 1, "Dry");
net.AddArc(rain, grass);
net.SetNodeDefinition(grass, new[] { 0.9, 0.1, 0.1, 0.9 });
net.SetEvidence("WetGrass", "Wet");
net.UpdateBeliefs();
double[] posterior = net.GetNodeValue("Rain");
for (int i = 0; i < posterior.Length; i++)
{
  Console.WriteLine("P(Rain = " + net.GetOutcomeId(rain, i) + " | WetGrass = Wet) = " + posterior[i].ToString("0.####"));
}
