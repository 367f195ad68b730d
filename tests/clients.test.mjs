// The Clients tab driven as a user; group files and the client blob read back from the host.
import { test, before, after } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync, writeFileSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin, until } from './helpers/host.mjs';

let host, page, errors, close;
const group = (g) => readFileSync(join(host.dataDir, 'db', 'newsletter', g + '.txt'), 'utf8');
// the host may be writing the blob just then: read again until it parses
function clients() {
  for (let i = 0; ; i++) {
    try { return JSON.parse(readFileSync(join(host.dataDir, 'db', 'clients', '@ByEmail.json'), 'utf8')); }
    catch (e) { if (i > 20) throw e; Atomics.wait(new Int32Array(new SharedArrayBuffer(4)), 0, 0, 50); }
  }
}
const inner = async (name) => {
  await page.click(`#PnxRecipTabs a[href="#${name}"]`);
  await page.waitForSelector(`#${name} table.PnxClientList`);
};
const row = (tab, email) => page.locator(`#${tab} tbody tr`, { hasText: email });
const names = (tab) => page.locator(`#${tab} td.ui-draggable`).allTextContents();
const button = (text) => page.click(`#RecipTop button.AddBtn:text("${text}")`);
async function drag(from, to) {
  const [a, b] = [await from.boundingBox(), await to.boundingBox()];
  await page.mouse.move(a.x + a.width / 2, a.y + a.height / 2);
  await page.mouse.down();
  await page.mouse.move(a.x + 20, a.y + 20, { steps: 3 });
  await page.mouse.move(b.x + b.width / 2, b.y + b.height / 2, { steps: 8 });
  await page.mouse.up();
}

before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  // no transactions yet, as on a fresh site: the lists are drawn all the same
  writeFileSync(join(host.dataDir, 'db', 'finances', 'transact.json'), '[]');
  await page.click('#TelteTixTabs a[href="#TabReceipients"]');
  await page.waitForSelector('#YesPlayLove table.PnxClientList');
});
after(() => close?.());

test('YesPlayLove opens first; addresses added on Test go into Test.txt and the client blob', async () => {
  assert.deepEqual(await page.locator('#PnxRecipTabs li').allTextContents(), ['All', 'YesPlayLove', 'Test', 'Spare']);
  assert.equal(await page.textContent('#PnxRecipTabs li.ui-tabs-active'), 'YesPlayLove');
  assert.equal(await page.textContent('#YesPlayLove div.ItemCount'), '3 items');
  assert.equal(await page.locator('#YesPlayLove td.Money.Dim').count(), 3);
  await inner('Test');
  await page.fill('textarea.Receipients', '"Eve Moss" <Eve.Moss@Example.com>, Finn Hale finn@hale.org, hana.ito@mail.org');
  await button('add addresses to list');
  await until(() => group('Test').includes('finn@hale.org'));
  assert.equal(group('Test'), '"" <hana.ito@mail.org>;\r\n"Ann Lee" <ann.lee@example.com>;\r\n"Cara Diaz" <cara.diaz@example.com>;\r\n' +
    '"Eve Moss" <eve.moss@example.com>;\r\n"Finn Hale" <finn@hale.org>;');
  await until(() => clients()['finn@hale.org']);
  const eve = clients()['eve.moss@example.com'];
  assert.deepEqual([eve.name, eve.groups.Test.member, eve.groups.YesPlayLove.member], ['Eve Moss', true, false]);
  assert.equal(await page.textContent('#Test div.ItemCount'), '5 items');
  assert.equal(await row('Test', 'hana.ito@mail.org').locator('td.ui-draggable').textContent(), '');
  assert.equal(await page.inputValue('textarea.Receipients'), '');
});

test('remove asks first: nothing without addresses, Cancel keeps, OK clears the mark; six or more show "... and N more"', async () => {
  await button('remove addresses from list');
  await page.waitForTimeout(300);
  assert.equal(await page.locator('div.PnxPop').count(), 0);

  await page.fill('textarea.Receipients', 'a1@x.com, a2@x.com, a3@x.com, a4@x.com, a5@x.com, a6@x.com, a7@x.com');
  await button('remove addresses from list');
  const msg = await page.innerHTML('div.PnxPop div.NsbPopMsg');
  assert.match(msg, /a5@x\.com&gt;,<br><br> \.\.\. and 2 more/);
  assert.ok(!msg.includes('a6@x.com'));
  await page.click('div.PnxPop button.PopCancel');

  await page.fill('textarea.Receipients', 'eve.moss@example.com');
  await button('remove addresses from list');
  assert.equal(await page.textContent('div.PnxPop div.NsbPopMsg'), 'Remove these people for sure?"" <eve.moss@example.com>,OKCancel');
  await page.click('div.PnxPop button.PopCancel');
  await page.waitForTimeout(300);
  assert.ok(group('Test').includes('eve.moss') && clients()['eve.moss@example.com'].groups.Test.member);
  assert.equal((await names('Test')).length, 5);

  await button('remove addresses from list');
  await page.click('div.PnxPop button.PopOk');
  await until(() => group('Test') === '"" <hana.ito@mail.org>;\r\n"Ann Lee" <ann.lee@example.com>;\r\n"Cara Diaz" <cara.diaz@example.com>;\r\n"Finn Hale" <finn@hale.org>;');
  await until(() => !clients()['eve.moss@example.com'].groups.Test.member);
  assert.deepEqual(await names('Test'), ['', 'Ann Lee', 'Cara Diaz', 'Finn Hale']);
  assert.equal(await page.textContent('#Test div.ItemCount'), '4 items');
});

test('on All a double-click toggles a group mark and renames a client in place', async () => {
  await inner('All');
  const yes = row('All', 'cara.diaz@example.com').locator('td.Group').first();
  assert.equal(await yes.textContent(), '');
  await yes.dblclick();
  assert.equal(await yes.textContent(), 'X');
  await until(() => clients()['cara.diaz@example.com'].groups.YesPlayLove.member);

  await row('All', 'bob.stone@example.com').locator('td.ui-draggable').dblclick();
  await page.keyboard.press('Control+A');
  await page.keyboard.type('Robert Stone');
  await page.keyboard.press('Enter');
  await until(() => clients()['bob.stone@example.com'].name === 'Robert Stone');
  const bob = clients()['bob.stone@example.com'];
  assert.deepEqual([bob.first_name, bob.last_name], ['Robert', 'Stone']);
  await until(() => group('All').includes('"Robert Stone" <bob.stone@example.com>;'));
});

test('a name dragged onto the textarea adds its address; dropped on the trash it leaves the group', async () => {
  await inner('Spare');
  const dan = row('Spare', 'dan.wu@example.com').locator('td.ui-draggable');
  await page.fill('textarea.Receipients', 'zed@z.net');
  await drag(dan, page.locator('textarea.Receipients'));
  await page.waitForFunction(() => document.querySelector('textarea.Receipients').value === '"" <zed@z.net>,\n"Dan Wu" <dan.wu@example.com>,\n');
  await drag(dan, page.locator('#Spare td.Trash'));
  await until(() => group('Spare') === '"Cara Diaz" <cara.diaz@example.com>;');
  await until(() => !clients()['dan.wu@example.com'].groups.Spare.member);
  assert.deepEqual(await names('Spare'), ['Cara Diaz']);
  // every redraw above bound RefreshClientList; one handler stays, for the list shown
  assert.equal(await page.evaluate(() => jQuery._data(document, 'events').RefreshClientList.length), 1);
  assert.deepEqual(errors, []);
});
